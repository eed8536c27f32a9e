/*
 * Uploads one local file to an Alibaba Cloud OSS bucket under a key made by appending name to the
 * configured objectName. The constructor builds one client from the supplied endpoint, keys and
 * security token, and both upload methods reuse it. PutObject reports success and failure through
 * OssTransforResult; PutObjectAsync returns a bool and raises the event only on failure.
 */
using System;
using Aliyun.OSS;
using System.Threading.Tasks;

namespace pelneza.Communication
{
    public class OssStore
    {
        private OssClient ossClient;
        private ossClientInfo oss;
        private string name;
        private string localpath;
        public EventHandler<OssTransforResulterArgs> OssTransforResult;

        public OssStore(ossClientInfo oss, string localpath, string name)
        {
            this.oss = oss;
            this.localpath = localpath;
            this.name = name;
            ossClient = new OssClient(this.oss.endpoint, this.oss.accessKeyId, this.oss.accessKeySecret, this.oss.SecurityToken);
        }

        public void PutObject()
        {
            try
            {
                // No separator is inserted: objectName "logs/" and name "a.txt" give key
                // "logs/a.txt", but "logs" would give "logsa.txt".
                ossClient.PutObject(oss.bucketName, oss.objectName + name, localpath);
                // Handlers get 200 on success, -1 with an exception on failure.
                OssTransforResult?.Invoke(this, new OssTransforResulterArgs(200, null));
            }
            catch (Aliyun.OSS.Common.OssException)
            {
                OssTransforResult?.Invoke(this, new OssTransforResulterArgs(-1, new Exception("上传失败！")));
            }
            catch (Exception)
            {
                OssTransforResult?.Invoke(this, new OssTransforResulterArgs(-1, new Exception("上传失败！")));
            }
        }

        public Task<bool> PutObjectAsync()
        {
            // The upload runs on a thread-pool thread, so a failure handler invoked here also runs
            // on that thread, not the caller's.
            return Task.Run(() => 
            {
                try
                {
                    ossClient.PutObject(oss.bucketName, oss.objectName + name, localpath);
                    return true;
                }
                catch (Exception)
                {
                    OssTransforResult?.Invoke(this, new OssTransforResulterArgs(-1, new Exception("上传失败！")));
                    return false;
                }
            });
        }
    }
}
