/*
 * Static application-wide events for start, close, view and form lifecycle, each raised through a
 * matching On method with a null sender. UiApplicationEventArgs carries the affected object and a
 * Cancel flag that handlers can set. The raising methods never read that flag, so any response to
 * Cancel belongs to the code that passed args in.
 */
using System;

namespace Worm.Ui.Core
{
    public class UiApplicationEventArgs : EventArgs
    {
        public object Object;
        /// <summary>
        /// Left false by the constructor; handlers set it on the same args instance the caller
        /// still holds.
        /// </summary>
        public bool Cancel;

        public UiApplicationEventArgs(object obj)
        {
            Object = obj;
        }
    }

    public class UiApplicationEvent
    {
        /// <summary>
        /// Static events keep their subscribers until those unsubscribe.
        /// </summary>
        public static event UiApplicationEventDelegate ApplicationStarted;
        public static event UiApplicationEventDelegate ApplicationClosing;
        public static event UiApplicationEventDelegate ViewLoaded;
        public static event UiApplicationEventDelegate ViewLoading;
        public static event UiApplicationEventDelegate FormLoaded;
        public static event UiApplicationEventDelegate FormLoading;
        public static event UiApplicationEventDelegate FormClosed;
        public static event UiApplicationEventDelegate FormClosing;

        public static void OnViewLoaded(UiApplicationEventArgs args)
        {
            // Does nothing when no handler is attached; every On method below follows this
            // pattern.
            if (ViewLoaded != null)
                ViewLoaded(null, args);
        }

        public static void OnViewLoading(UiApplicationEventArgs args)
        {
            if (ViewLoading != null)
                ViewLoading(null, args);
        }

        public static void OnFormLoaded(UiApplicationEventArgs args)
        {
            if (FormLoaded != null)
                FormLoaded(null, args);
        }

        public static void OnFormLoading(UiApplicationEventArgs args)
        {
            if (FormLoading != null)
                FormLoading(null, args);
        }

        public static void OnFormClosed(UiApplicationEventArgs args)
        {
            if (FormClosed != null)
                FormClosed(null, args);
        }

        public static void OnFormClosing(UiApplicationEventArgs args)
        {
            if (FormClosing != null)
                FormClosing(null, args);
        }

        public static void OnApplicationStarted(UiApplicationEventArgs args)
        {
            if (ApplicationStarted != null)
                ApplicationStarted(null, args);
        }

        public static void OnApplicationClosing(UiApplicationEventArgs args)
        {
            if (ApplicationClosing != null)
                ApplicationClosing(null, args);
        }
    }
}
