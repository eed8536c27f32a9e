// Stand-in for the Aliyun OSS storage SDK, which is not served: OssClient.PutObject sends the
// file as an HTTP PUT to {endpoint}/{bucket}/{key}; a refused PUT throws OssException.
using System;
using System.IO;
using System.Net.Http;

namespace Aliyun.OSS
{
    public class OssClient
    {
        private static readonly HttpClient http = new HttpClient();
        private readonly string endpoint;

        /// <summary>
        /// The key id, secret and token are ignored in this stub, so requests go out unsigned,
        /// unlike the OSS SDK, which signs each request with them.
        /// </summary>
        public OssClient(string endpoint, string accessKeyId, string accessKeySecret, string securityToken)
        {
            this.endpoint = endpoint.TrimEnd('/');
        }

        public void PutObject(string bucketName, string key, string fileToUpload)
        {
            using (var content = new ByteArrayContent(File.ReadAllBytes(fileToUpload)))
            {
                HttpResponseMessage response;
                try
                {
                    response = http.PutAsync(endpoint + "/" + bucketName + "/" + key, content).GetAwaiter().GetResult();
                }
                catch (HttpRequestException ex)
                {
                    throw new Common.OssException(ex.Message, ex);
                }
                if (!response.IsSuccessStatusCode)
                {
                    throw new Common.OssException("PUT " + key + " refused: " + (int)response.StatusCode);
                }
            }
        }
    }
}

namespace Aliyun.OSS.Common
{
    public class OssException : Exception
    {
        public OssException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }
}
