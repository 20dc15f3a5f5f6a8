rem Stand-in for the simulator application's FinalBatchTruck.bat
