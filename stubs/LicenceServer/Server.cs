// Stand-in for the licence server at endPoint: answers SOAP on loopback and always refuses. It grants no licence,
// whatever it is sent: a non-zero return_code, grantedDays 0, and no serial number.
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using SMKCOM;

namespace LicenceServer
{
    public class Server
    {
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// Escucha en el host y el puerto del endPoint
        /// </summary>
        public Server(string endPoint)
        {
            listener.Prefixes.Add(new Uri(endPoint).GetLeftPart(UriPartial.Authority) + "/");
        }

        public static void Main(string[] args)
        {
            new Server(args[0]).Start();
            Console.WriteLine("Servidor de licencias (stand-in) escuchando en " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                string request = new StreamReader(context.Request.InputStream).ReadToEnd();
                string operation = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
                try
                {
                    byte[] body = Encoding.UTF8.GetBytes(answer(operation, request));
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                catch (XmlException)
                {
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private static string answer(string operation, string request)
        {
            string result;
            if (operation == "getSerialNumber")
            {
                result = "<return></return>";
            }
            else
            {
                operation = "checkSimNET4";
                result = "<return_code>1</return_code>" +
                    "<return_message>Licencia denegada por el servidor</return_message>" +
                    "<grantedDays>0</grantedDays>" +
                    "<authentication_type>0</authentication_type>" +
                    "<sendTelemetryType>0</sendTelemetryType>" +
                    "<hwidSFM>" + SecurityElement.Escape(XML.getElement(request, "hwid")) + "</hwidSFM>";
            }
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                "<SOAP-ENV:Body><ns1:" + operation + "Response xmlns:ns1=\"http://tempuri.org\">" + result +
                "</ns1:" + operation + "Response></SOAP-ENV:Body></SOAP-ENV:Envelope>";
        }
    }
}
