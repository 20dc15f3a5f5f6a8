// Stand-in for SOAP of the maker's SMKCOM library: posts a SOAP request over HTTP and returns the answer's body.
using System.IO;
using System.Net;
using System.Text;

namespace SMKCOM
{
    public class SOAP
    {
        /// <summary>
        /// Envía el request al endPoint y devuelve la respuesta; lanza una excepción si el servidor no
        /// responde a tiempo o responde con un error HTTP
        /// </summary>
        public static string performSOAPOperation(string request, string operation, string endPoint, int timeout)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(endPoint);
            webRequest.Method = "POST";
            webRequest.ContentType = "text/xml; charset=utf-8";
            webRequest.Headers.Add("SOAPAction", operation);
            webRequest.Timeout = timeout;

            byte[] body = Encoding.UTF8.GetBytes(request);
            using (Stream stream = webRequest.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }

            using (WebResponse response = webRequest.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
