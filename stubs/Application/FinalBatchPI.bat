rem Stand-in for the simulator application's FinalBatchPI.bat
