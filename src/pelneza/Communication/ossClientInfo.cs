namespace pelneza.Communication
{
    /// <summary>
    /// oss 请求凭证的client 信息
    /// </summary>
    public class ossClientInfo
    {
        /// <summary>
        /// oss 请求ID accessKeyId
        /// </summary>
        string _accessKeyId;
        /// <summary>
        /// oss 请求ID accessKeySecret
        /// </summary>
        string _accessKeySecret;
        /// <summary>
        /// oss 请求ID SecurityToken
        /// </summary>
        string _SecurityToken;
        /// <summary>
        /// oss 地址
        /// </summary>
        string _endpoint;
        /// <summary>
        /// oss bucket
        /// </summary>
        string _bucketName;
        /// <summary>
        /// oss objectname
        /// </summary>
        string _objectName;

        /// <summary>
        /// 获取和设置上传凭证accessKeyId
        /// </summary>
        public string accessKeyId
        {
            // Returns exactly what was last assigned, with no trimming or validation, so an
            // expired or blank value passes through unchanged.
            get
            {
                return _accessKeyId;
            }

            set
            {
                _accessKeyId = value;
            }
        }
        /// <summary>
        /// 获取和设置上传凭证 accessKeySecret
        /// </summary>
        public string accessKeySecret
        {
            get
            {
                return _accessKeySecret;
            }

            set
            {
                _accessKeySecret = value;
            }
        }
        /// <summary>
        /// 获取和设置上传凭证 SecurityToken
        /// </summary>
        public string SecurityToken
        {
            get
            {
                return _SecurityToken;
            }

            // The security token belongs with the temporary key pair; set all three from the same
            // credential response so they match.
            set
            {
                _SecurityToken = value;
            }
        }
        /// <summary>
        /// 获取和设置上传凭证 endpoint
        /// </summary>
        public string endpoint
        {
            get
            {
                return _endpoint;
            }

            set
            {
                _endpoint = value;
            }
        }
        /// <summary>
        /// 获取和设置上传凭证 bucket
        /// </summary>
        public string bucketName
        {
            get
            {
                return _bucketName;
            }

            set
            {
                _bucketName = value;
            }
        }
        /// <summary>
        /// 获取和设置上传凭证 objectName
        /// </summary>
        public string objectName
        {
            get
            {
                return _objectName;
            }

            set
            {
                _objectName = value;
            }
        }
        /// <summary>
        /// Only objectName gets a default; the credential, endpoint and bucket fields stay null
        /// until set, so callers must fill them before building a storage client.
        /// </summary>
        public ossClientInfo()
        {
            // Starting at an empty string means code that appends to or measures the object name
            // never meets null here.
            _objectName = "";
        }
    }
}
