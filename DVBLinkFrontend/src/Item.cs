/*
 * XML-serialized description of a server media object: identifiers, playback URL, thumbnail,
 * delete permission, size and creation time. Each DefaultValue attribute lets XmlSerializer omit
 * that element when the property holds its default.
 */
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

namespace DVBLinkFrontend
{
    [XmlRootAttribute(ElementName = "item", Namespace = "http://www.tortetix.com", IsNullable = false)]
    [XmlTypeAttribute("item")]
    public partial class Item
    {
        [XmlElement(ElementName = "object_id")]
        [DefaultValue("")]
        public string ObjectID { get; set; }
        [XmlElement(ElementName = "parent_id")]
        [DefaultValue("")]
        public string ParentID { get; set; }
        [XmlElement(ElementName = "url")]
        [DefaultValue("")]
        public string Url { get; set; }
        [XmlElement(ElementName = "thumbnail")]
        [DefaultValue("")]
        public string Thumbnail { get; set; }
        /// <summary>
        /// Read by CreateDetailsCommands to decide whether the Delete command is offered.
        /// </summary>
        [XmlElement(ElementName = "can_be_deleted")]
        [DefaultValue(false)]
        public bool CanBeDeleted { get; set; }
        [XmlElement(ElementName = "size")]
        [DefaultValue(0)]
        public long Size { get; set; }
        [XmlElement(ElementName = "creation_time")]
        [DefaultValue(0)]
        public long CreationTime { get; set; }
    }
}
