using System;
using System.Xml.Serialization;
using System.ComponentModel;

//Пространство имен
namespace DVBLinkFrontend
{
    //Типы контейнеров
    public enum ContainerType
    {
        /// <summary>
        /// XmlEnum makes the XML carry the numeric text, so a value outside "-1" to "3" cannot be
        /// mapped to a member.
        /// </summary>
        [XmlEnum("-1")]
        CONTAINER_UNKNOWN = -1, //!< Неизвестный тип контейнера
        [XmlEnum("0")]
        CONTAINER_SOURCE   = 0, 
        [XmlEnum("1")]
        CONTAINER_TYPE     = 1, //!< Тип контейнера
        [XmlEnum("2")]
        CONTAINER_CATEGORY = 2, //!< Категория контейнеров
        [XmlEnum("3")]
        CONTAINER_GROUP    = 3, //!< Группа записей
    }

    //Типы контейнерных объектов
    public enum ObjectType
    {
        [XmlEnum("-1")]
        OBJECT_UNKNOWN      = -1, //!< Неизвестный тип объекта
        /// <summary>
        /// Тип для контейнерного объекта - объекта, который может также представлять несколько других дочерних объектов.
        /// </summary>
        [XmlEnum("0")]
        OBJECT_CONTAINER = 0,
        /// <summary>
        /// Тип для конечного объекта - объекта, который не может представлять никакие другие дочерние объекты.
        /// </summary>
        [XmlEnum("1")]
        OBJECT_ITEM      = 1
    }

    /// <summary>
    /// Element "container". TotalCount holds OBJECT_COUNT_UNKNOWN (-1) when the count is not known.
    /// </summary>
    [XmlRoot(ElementName = "container", IsNullable = false, Namespace = "http://www.tortetix.com")]
    [XmlType("container")]
    public class Container
    {
        /// <summary>
        /// Счетчик, означающий неопределенное количество объектов
        /// </summary>
        public static readonly int OBJECT_COUNT_UNKNOWN = -1;

        /// <summary>
        /// Идентификатор объекта
        /// </summary>
        [XmlElement(ElementName = "object_id")]
        [DefaultValue("")]
        public string ObjectID { get; set; }

        /// <summary>
        /// Идентификатор контейнера, в котором содержится данный объект
        /// </summary>
        [XmlElement(ElementName = "parent_id")]
        [DefaultValue("")]
        public string ParentID { get; set; }

        /// <summary>
        /// Название контейнера
        /// </summary>
        [XmlElement(ElementName = "name")]
        [DefaultValue("")]
        public string Name { get; set; }

        /// <summary>
        /// Краткое описание
        /// </summary>
        [XmlElement(ElementName = "description")]
        [DefaultValue("")]
        public string Description { get; set; }

        /// <summary>
        /// Локация логотипа для контейнера
        /// </summary>
        [XmlElement(ElementName = "logo")]
        [DefaultValue("")]
        public string Logotype { get; set; }

        /// <summary>
        /// Тип контейнера
        /// </summary>
        [XmlElement(ElementName = "container_type")]
        public ContainerType Type { get; set; }

        /// <summary>
        /// Тип конечных объектов, содержащихся в контейнерах
        /// </summary>
        [XmlElement(ElementName = "content_type")]
        public ItemType ContentType { get; set; }

        /// <summary>
        /// Общее количество объектов, содержащихся в этом контейнере
        /// </summary>
        [XmlElement(ElementName = "total_count")]
        public int TotalCount { get; set; }

        public Container() {}
    }

    /// <summary>
    /// Root element "containers". Its entries are Container elements.
    /// </summary>
    [XmlRoot(ElementName = "containers", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class ContainerList : System.Collections.Generic.List<Container>
    {
    }


    /// <summary>
    /// These values are stored as an int in DetailsCommand.Type and cast back in
    /// OnDetailsActionInvoked. They carry no XmlEnum, since they are not part of the XML exchange.
    /// </summary>
    public enum DetailsActionType
    {
        Play        = 0,
        Resume      = 1,
        StopRecord  = 2,
        Delete      = 3
    }

    //Состояния записанных передач
    public enum RecordedTVState
    {
        /// <summary>
        /// RTVS_IN_PROGRESS is the only state for which the details page offers a stop button.
        /// </summary>
        [XmlEnum("0")]
        RTVS_IN_PROGRESS        = 0, //!< Запись в процессе
        [XmlEnum("1")]
        RTVS_ERROR              = 1, //!< Ошибка записи
        [XmlEnum("2")]
        RTVS_FORCED_TO_COMPLETION = 2, //!< Запись принудительно завершена
        [XmlEnum("3")]
        RTVS_COMPLETED          = 3, //!< Запись успешно завершена
    }
}
