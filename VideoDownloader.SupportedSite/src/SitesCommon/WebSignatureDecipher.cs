using System;
using System.IO;
using System.Net;

namespace VideoDownloader.SupportedSite.SitesCommon
{
    public class WebSignatureDecipher
    {
        private const string _baseDecipherRequestUrl = "http://dravoto.com/SignatureDecoder/decoder.php?text={0}";
        private const int _defaultRequestTimeout = 10000;

        public WebSignatureDecipher()
        {
        }

        public static string Decipher(string signature)
        {
            string result;
            try
            {
                var httpWebRequest = WebRequest.Create(GenerateUri(signature)) as HttpWebRequest;
                httpWebRequest.Timeout = _defaultRequestTimeout;
                httpWebRequest.ReadWriteTimeout = _defaultRequestTimeout;

                using (WebResponse response = httpWebRequest.GetResponse())
                {
                    using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        result = streamReader.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                result = YoutubeSignatureDecipher.Decipher(signature);
            }

            return result;
        }

        private static string GenerateUri(string signature)
        {
            return string.Format(_baseDecipherRequestUrl, signature);
        }
    }
}
