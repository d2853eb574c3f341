// Stand-in for the Windows toast notification API (the operating system's notification
// service, not rebuilt): the toast templates are XML documents as on Windows; a notifier
// "shows" a toast by writing its texts to the trace.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Data.Xml.Dom
{
    public class XmlDocument
    {
        internal readonly System.Xml.XmlDocument Inner = new System.Xml.XmlDocument();

        public XmlNodeList GetElementsByTagName(string name) { return new XmlNodeList(Inner.GetElementsByTagName(name)); }
        public XmlText CreateTextNode(string data) { return new XmlText(Inner.CreateTextNode(data)); }
    }

    public class XmlNode
    {
        internal readonly System.Xml.XmlNode Inner;
        internal XmlNode(System.Xml.XmlNode inner) { Inner = inner; }

        public object NodeValue { get { return Inner.Value; } set { Inner.Value = value as string; } }
        public XmlNamedNodeMap Attributes { get { return new XmlNamedNodeMap(Inner.Attributes); } }
        public XmlNode AppendChild(XmlNode child) { Inner.AppendChild(child.Inner); return child; }
    }

    public class XmlElement : XmlNode { internal XmlElement(System.Xml.XmlNode inner) : base(inner) { } }

    public class XmlText : XmlNode { internal XmlText(System.Xml.XmlNode inner) : base(inner) { } }

    public class XmlNamedNodeMap
    {
        private readonly System.Xml.XmlAttributeCollection _attributes;
        internal XmlNamedNodeMap(System.Xml.XmlAttributeCollection attributes) { _attributes = attributes; }

        public XmlNode GetNamedItem(string name) { var a = _attributes?.GetNamedItem(name); return a == null ? null : new XmlNode(a); }
    }

    public class XmlNodeList
    {
        private readonly System.Xml.XmlNodeList _nodes;
        internal XmlNodeList(System.Xml.XmlNodeList nodes) { _nodes = nodes; }

        public XmlNode this[int index] { get { return new XmlElement(_nodes[index]); } }
    }
}

namespace Windows.UI.Notifications
{
    using Windows.Data.Xml.Dom;
    using Windows.Foundation;

    public enum ToastTemplateType { ToastImageAndText01, ToastImageAndText02, ToastImageAndText03, ToastImageAndText04 }

    public enum ToastDismissalReason { UserCanceled, ApplicationHidden, TimedOut }

    public class ToastDismissedEventArgs { public ToastDismissalReason Reason { get; internal set; } }

    public class ToastFailedEventArgs { public Exception ErrorCode { get; internal set; } }

    public class ToastNotification
    {
        public ToastNotification(XmlDocument content) { Content = content; }

        public XmlDocument Content { get; }
        public event TypedEventHandler<ToastNotification, object> Activated;
        public event TypedEventHandler<ToastNotification, ToastDismissedEventArgs> Dismissed;
        public event TypedEventHandler<ToastNotification, ToastFailedEventArgs> Failed;

        internal void Dismiss(ToastDismissalReason reason) { Dismissed?.Invoke(this, new ToastDismissedEventArgs { Reason = reason }); }
    }

    public class ToastNotifier
    {
        private readonly string ApplicationId;

        internal ToastNotifier(string applicationId) { ApplicationId = applicationId; }

        public void Show(ToastNotification toast)
        {
            var texts = toast.Content.Inner.GetElementsByTagName("text").Cast<System.Xml.XmlNode>().Select(t => t.InnerText);
            Trace.WriteLine(ApplicationId + " toast: " + string.Join(" / ", texts));
        }

        public void Hide(ToastNotification toast)
        {
            toast.Dismiss(ToastDismissalReason.ApplicationHidden);
        }
    }

    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier(string applicationId) { return new ToastNotifier(applicationId); }

        /// <summary>
        /// Image and text templates: one image and one (01, 03) or two (02) text lines.
        /// </summary>
        public static XmlDocument GetTemplateContent(ToastTemplateType type)
        {
            int lines = type == ToastTemplateType.ToastImageAndText02 ? 2 : type == ToastTemplateType.ToastImageAndText04 ? 3 : type == ToastTemplateType.ToastImageAndText03 ? 2 : 1;
            var document = new XmlDocument();
            var texts = string.Concat(Enumerable.Range(1, lines).Select(i => "<text id=\"" + i + "\"></text>"));
            document.Inner.LoadXml("<toast><visual><binding template=\"" + type + "\"><image id=\"1\" src=\"\"/>" + texts + "</binding></visual></toast>");
            return document;
        }
    }
}
