/*
 * Entry point of the add-in and the shared service that experiences reach through
 * MediaLibrary.Current. The constructor stores the page session and host, registers itself as
 * Current, and creates a pipe client for the backend. Start builds the root gallery from a
 * SourceExperience and shows it. The request methods send an XML string over the pipe and turn
 * every failure into an empty string, null or false instead of an exception. GoToGallery and
 * GoToDetails hand a page to markup resources, and the MessageBoxShow overloads wrap the host's
 * dialog.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.UI;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.Extensibility;
using DVBLink.Common;
using System.Threading;
using System.Reflection;

namespace DVBLinkFrontend
{
    /// <summary>
    /// Главный класс Media Library
    /// </summary>
    public class MediaLibrary : ModelItem, IEntryPoint
    {
        //Свойства
        /// <summary>
        /// Свойство, возвращающее текст для пустой категории.
        /// </summary>
        [MarkupVisible]
        private string ContainerEmptyText
        {
            // Private but MarkupVisible, so markup can bind to the localized text shown for an
            // empty container.
            get { return Localization.Instance.GetString(Localization.IDS_CONTAINER_EMPTY_TEXT); }
        }


        /// <summary>
        /// Keys of the model dictionary passed to markup pages. Both GoTo methods fill exactly
        /// these two keys, so gallery and details markup must read the page and this object under
        /// these names.
        /// </summary>
        private static readonly string APPLICATION_PROPERTY = "Application";
        private static readonly string PAGE_PROPERTY = "Page";

        /// <summary>
        /// Base resource path. The gallery and details page resources are formed by appending their
        /// names to it.
        /// </summary>
        private static readonly string RESOURCE_ADDRESS = "resx://DVBLinkFrontend/DVBLinkFrontend.Resources/";
        private static readonly string GALLERY_PAGE_RESOURCE = RESOURCE_ADDRESS + "GalleryPage";
        private static readonly string DETAILS_PAGE_RESOURCE = RESOURCE_ADDRESS + "DetailsPage";


        /// <summary>
        /// Assigned in the constructor. Current is therefore null before any MediaLibrary is built,
        /// and it points to the most recently constructed one after that.
        /// </summary>
        private static MediaLibrary single_instance_;
        /// <summary>
        /// Доступ со "статической" ссылкой на текущий инстанс класса MediaLibrary
        /// </summary>
        public static MediaLibrary Current
        {
            get { return MediaLibrary.single_instance_; }
        }

        private AddInHost host_;
        private HistoryOrientedPageSession session_;
        private PipeClientWrapper pipe_client_;

        /// <summary>
        /// Интерфейс, предоставляющий доступ к функционалу Media Center
        /// </summary>
        public MediaCenterEnvironment MediaCenterEnvironment
        {
            // Returns null when there is no host, rather than throwing.
            get { return this.host_ == null ? null : this.host_.MediaCenterEnvironment; }
        }

        public MediaExperience MediaExperience
        {
            // If the host returns no MediaExperience, the getter waits 200 ms and asks again. If
            // it is still null, it uses reflection to set the host environment's non-public
            // _checkedMediaExperience field to false and reads the property once more. Any
            // reflection error is swallowed, so callers can still receive null.
            get
            {
                if (this.host_ == null)
                {
                    return null;
                }

                MediaExperience media_experience = this.MediaCenterEnvironment.MediaExperience;

                if (media_experience == null)
                {
                    // This blocks the calling thread for 200 ms, and it does so on every call
                    // where the first read returns null.
                    Thread.Sleep(200);
                    media_experience = this.MediaCenterEnvironment.MediaExperience;
                    if (media_experience == null)
                    {
                        try
                        {
                            FieldInfo pFldInfo = AddInHost.Current.MediaCenterEnvironment.GetType().GetField("_checkedMediaExperience", BindingFlags.NonPublic | BindingFlags.Instance);
                            if (pFldInfo != null)
                            {
                                pFldInfo.SetValue(this.MediaCenterEnvironment, false);
                                media_experience = this.MediaCenterEnvironment.MediaExperience;
                            }
                        }
                        catch(Exception e)
                        {
                        }
                    }
                }

                return media_experience;
            }
        }

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="session"></param>
        /// <param name="host"></param>
        public MediaLibrary(HistoryOrientedPageSession session, AddInHost host)
        {
            Utils.Unrestrict();

            this.session_ = session;
            this.host_ = host;

            // Experiences call MediaLibrary.Current for navigation and backend requests, so this
            // registration must happen before any page is built.
            MediaLibrary.single_instance_ = this;

            // The pipe name is a fixed constant plus a postfix that Utils.GetPostfix derives from
            // the host's capabilities. Because host_ is dereferenced here, a null host throws
            // during construction.
            this.pipe_client_ = new PipeClientWrapper(DVBLinkConstants.DVBLINK_BACKEND_PIPE + Utils.GetPostfix(this.host_.MediaCenterEnvironment.Capabilities));
        }

        //Методы
        /// <summary>
        /// Функция, выполняющая запуск приложения - создание начальной страницы UI и ее отображение
        /// </summary>
        public void Start()
        {
            // Any exception while building or showing the root gallery is reported in an error
            // dialog instead of propagating to the host.
            try
            {
                GalleryPage gallery_page = this.CreateGalleryPage();
                this.GoToGallery(gallery_page);
            }
            catch (Exception ex)
            {
                this.MessageBoxShow(ex.Message, Localization.Instance.GetString(Localization.IDS_CAPTION_ERROR));
            }
        }

        /// <summary>
        /// Функция, выполняющая освобождение ресурсов
        /// </summary>
        public void Stop()
        {
        }

        /// <summary>
        /// Формирование начального представления медиа библиотеки.
        /// </summary>
        /// <returns></returns>
        public GalleryPage CreateGalleryPage()
        {
            // The root view is always a SourceExperience opened at ObjectRequester.OBJECT_ROOT_ID,
            // with the localized library title.
            SourceExperience experience = new SourceExperience();

            return experience.CreateGalleryPage(ObjectRequester.OBJECT_ROOT_ID, Localization.Instance.GetString(Localization.IDS_MEDIA_LIBRARY_TITLE));
        }

        /// <summary>
        /// Получение адреса сервера DVBLink
        /// </summary>
        public string GetServerAddress()
        {
            string server_address = string.Empty;

            // No reply, an error reply or a mismatched command makes CommandExecute throw. The
            // catch maps all of these to an empty string.
            try
            {
                PipeData response = null;
                this.pipe_client_.CommandExecute(DVBLinkConstants.COMMAND_GET_SERVER_ADDRESS, string.Empty, out response);
                server_address = response.DataString;
            }
            catch
            {
                server_address = string.Empty;
            }

            return server_address;
        }

        /// <summary>
        /// Получение от DVBLink сервера информации об объекте
        /// </summary>
        /// <param name="xml_request"></param>
        /// <returns></returns>
        public Object<T> GetObject<T>(string xml_request)
        {
            Object<T> item = null;

            try
            {
                PipeData response = null;
                this.pipe_client_.CommandExecute(DVBLinkConstants.COMMAND_GET_OBJECT, xml_request, out response);
                // The reply's DataString is deserialized as XML into Object<T>. Pipe or parse
                // failures both produce null, so callers must check for null.
                item = Utils.XmlDeserialize<Object<T>>(response.DataString);
            }
            catch (Exception ex)
            {
                item = null;
            }

            return item;
        }

        /// <summary>
        /// Удаление данных на диске
        /// </summary>
        /// <param name="xml_request"></param>
        /// <returns></returns>
        public bool RemoveObject(string xml_request)
        {
            bool res = false;

            try
            {
                PipeData response = null;
                this.pipe_client_.CommandExecute(DVBLinkConstants.COMMAND_REMOVE_OBJECT, xml_request, out response);
                // The reply is deserialized as a bool. Any failure, including a pipe error, reads
                // as false, which is the same as the server declining the removal.
                res = Utils.XmlDeserialize<bool>(response.DataString);
            }
            catch
            {
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Запрос на остановку записи
        /// </summary>
        /// <param name="xml_request"></param>
        /// <returns></returns>
        public bool StopRecording(string xml_request)
        {
            bool res = false;

            try
            {
                PipeData response = null;
                this.pipe_client_.CommandExecute(DVBLinkConstants.COMMAND_STOP_RECORDING, xml_request, out response);
                // Same protocol as RemoveObject, using the stop-recording command. A false result
                // is what RecordedTVExperience reports to the user as "not stopped".
                res = Utils.XmlDeserialize<bool>(response.DataString);
            }
            catch
            {
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Переход к указанной странице UI в виде представления файлового списка
        /// </summary>
        /// <param name="page"></param>
        public void GoToGallery(GalleryPage page)
        {
            // Does nothing when there is no session or the page is null. Callers such as the
            // category tile handler rely on this for a null gallery page.
            if (this.session_ != null && page != null)
            {
                // A fresh model is built for each navigation, so every page visit gets its own
                // dictionary.
                Dictionary<string, object> model = new Dictionary<string, object>();
                model[MediaLibrary.PAGE_PROPERTY] = page;
                model[MediaLibrary.APPLICATION_PROPERTY] = this;

                this.session_.GoToPage(GALLERY_PAGE_RESOURCE, model);
            }
        }

        /// <summary>
        /// Переход к указанной странице UI в виде представления детализированного описания
        /// </summary>
        /// <param name="page"></param>
        public void GoToDetails(DetailsPage page)
        {
            if (this.session_ != null && page != null)
            {
                Dictionary<string, object> model = new Dictionary<string, object>();
                model[MediaLibrary.PAGE_PROPERTY] = page;
                model[MediaLibrary.APPLICATION_PROPERTY] = this;

                this.session_.GoToPage(DETAILS_PAGE_RESOURCE, model);
            }
        }

        public void GoToBack()
        {
            if (this.session_ != null)
            {
                // Uses the session's own history, so only pages reached through this session are
                // stepped back through.
                this.session_.BackPage();
            }
        }

        /// <summary>
        /// Простое диалоговое окно
        /// </summary>
        /// <param name="text"></param>
        /// <param name="caption"></param>
        public void MessageBoxShow(string text, string caption)
        {
            // Modal dialog with an OK button that closes by itself after DIALOG_VISIBLE_TIMEOUT_SEC seconds.
            this.host_.MediaCenterEnvironment.Dialog(text, caption, DialogButtons.Ok, DVBLinkConstants.DIALOG_VISIBLE_TIMEOUT_SEC, true);
        }

        /// <summary>
        /// Простое диалоговое окно
        /// </summary>
        /// <param name="text"></param>
        /// <param name="caption"></param>
        /// <param name="buttons"></param>
        public int MessageBoxShow(string text, string caption, System.Collections.IEnumerable buttons)
        {
            // The host's result is cast to int. Callers compare it with button IDs such as
            // Constants.YES_BUTTON_ID, and the buttons are labels given in display order.
            return (int)this.host_.MediaCenterEnvironment.Dialog(text, caption, buttons, DVBLinkConstants.DIALOG_VISIBLE_TIMEOUT_SEC, true, null);
        }
    }

}
