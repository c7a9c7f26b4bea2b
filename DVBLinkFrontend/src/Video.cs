/*
 * Item with a video_info element carrying the details that CreateSummary and CreateFooter read.
 */
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

namespace DVBLinkFrontend
{
    [XmlRootAttribute(ElementName = "video", Namespace = "http://www.tortetix.com", IsNullable = false)]
    [XmlTypeAttribute("video")]
    public class Video: Item
    {
        [XmlElement(ElementName = "video_info")]
        [DefaultValue(null)]
        public VideoInfo VideoInfo { get; set; }
    }
}
