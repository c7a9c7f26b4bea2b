using System.Xml.Serialization;
using System.ComponentModel;

namespace DVBLinkFrontend
{
    /// <summary>
    /// Типы медиа объектов
    /// </summary>
    public enum ItemType
    {
        /// <summary>
        /// XmlEnum makes the XML carry the numeric text "-1" to "3" rather than the member names.
        /// </summary>
        [XmlEnum("-1")]
        ITEM_UNKNOWN = -1,
        [XmlEnum("0")]
        ITEM_RECORDED_TV = 0, //!< Записанная передача
        [XmlEnum("1")]
        ITEM_VIDEO = 1, //!< Видео файл
        [XmlEnum("2")]
        ITEM_AUDIO = 2, //!< Аудио файл
        [XmlEnum("3")]
        ITEM_IMAGE = 3, //!< Графический файл
    }

    /// <summary>
    /// Атакой класс не должен содержать деструктор
    /// </summary>
    public partial class Item
    {
        /// <summary>
        /// Тип объекта
        /// </summary>
        [XmlElement(ElementName = "item_type")]
        public ItemType EntryType { get; set; }

        /// <summary>
        /// Локация объекта (URL)
        /// </summary>
        [XmlElement(ElementName = "ref_id")]
        [DefaultValue("")]
        public string RefID { get; set; }

        /// <summary>
        /// The constructor is protected, so only derived types such as RecordedTV can be
        /// instantiated.
        /// </summary>
        protected Item() { }
    }

    /// <summary>
    /// Root element "items" in the same namespace as Item. Its entries are Item elements.
    /// </summary>
    [XmlRoot(ElementName = "items", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class ItemList : System.Collections.Generic.List<Item>
    {
    }
}
