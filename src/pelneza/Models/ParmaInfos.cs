using System.Collections.Generic;

namespace pelneza.Models
{
    /// <summary>
    /// 上传参数: one group of parameters sent with the upload of a finished picture.
    /// </summary>
    public abstract class ParmaInfos
    {
    }

    /// <summary>
    /// One smart mark on the picture: the mark chosen, or the recognised region when none was.
    /// </summary>
    public class SmartMarkParmainfo
    {
        public int MarkId { get; set; }

        public SmartMarkParmainfo(int markId)
        {
            MarkId = markId;
        }
    }

    public class SmartMarkParmainfos : ParmaInfos
    {
        public List<SmartMarkParmainfo> Infos { get; set; }

        public SmartMarkParmainfos(List<SmartMarkParmainfo> infos)
        {
            Infos = infos;
        }
    }

    /// <summary>
    /// The template on the picture, by its ID.
    /// </summary>
    public class ModelMarkParmaInfo
    {
        public string ID { get; set; }

        public ModelMarkParmaInfo(string id)
        {
            ID = id;
        }
    }

    public class ModelMarkParmaInfos : ParmaInfos
    {
        public List<ModelMarkParmaInfo> Infos { get; set; }

        public ModelMarkParmaInfos(List<ModelMarkParmaInfo> infos)
        {
            Infos = infos;
        }
    }
}
