/*
 * Holds the path of the image to process, the shared network client and a progress callback for
 * remove-mark tasks. Subclasses set these through the constructor and implement RunAsync to do the
 * work.
 */
using MarkProgress;
using pelneza.Communication;
using System;
using System.Threading.Tasks;

namespace RemoveMarkBase
{
    /// <summary>
    /// 新版去水印图像处理类处理
    /// </summary>
    internal abstract class RemoveMarkTaskBase
    {
        string targetPath;//要处理的原始图片地址
        public NetCommunication NetClient;

        /// <summary>
        /// This is a public delegate field, not an event, so any caller can replace it or invoke
        /// it.
        /// </summary>
        public EventHandler<ProgressEventArgs> ProgressChanged;


        /// <summary>
        /// 要处理的原始图片地址
        /// </summary>
        public string GetTargetPath()
        {
            return targetPath;
        }

        public void SetTargetPath(string value)
        {
            targetPath = value;
        }

        public RemoveMarkTaskBase(string org)
        {
            NetClient = NetCommunication.GetNetCommunication();
            SetTargetPath(org);
        }

        /// <summary>
        /// 处理图片方法
        /// </summary>
        public abstract Task RunAsync();
    }
}
