/*
 * Sends WPF diagnostic trace output at Warning level and above from each PresentationTraceSources
 * source, and from the global Trace listeners, to one text file.
 */
using System.Diagnostics;
using ZACSCommon;

namespace ZENLAVO.Test
{
    class WPFTrace
    {
        /// <summary>
        /// Each call creates another listener on the same file and adds it to every source again.
        /// </summary>
        public static void Enable()
        {
            SourceLevels lev = SourceLevels.Warning;
            // The relative file name resolves against the current working directory, and this one
            // listener instance is shared by every source below.
            TextWriterTraceListener traceListener = new TextWriterTraceListener("WPF_Trace.txt");

            Trace.Listeners.Add(traceListener);
            // Refresh rereads the trace configuration first, so the levels and listeners set
            // afterwards are applied on top of it.
            PresentationTraceSources.Refresh();
            // Warning lets warnings, errors and critical events through, and drops information and
            // verbose ones.
            PresentationTraceSources.AnimationSource.Switch.Level = lev;
            PresentationTraceSources.AnimationSource.Listeners.Add(traceListener);

            PresentationTraceSources.DataBindingSource.Switch.Level = lev;
            PresentationTraceSources.DataBindingSource.Listeners.Add(traceListener);
            PresentationTraceSources.DependencyPropertySource.Switch.Level = lev;
            PresentationTraceSources.DependencyPropertySource.Listeners.Add(traceListener);
            PresentationTraceSources.DocumentsSource.Switch.Level = lev;
            PresentationTraceSources.DocumentsSource.Listeners.Add(traceListener);
            PresentationTraceSources.FreezableSource.Switch.Level = lev;
            PresentationTraceSources.FreezableSource.Listeners.Add(traceListener);
            PresentationTraceSources.HwndHostSource.Switch.Level = lev;
            PresentationTraceSources.HwndHostSource.Listeners.Add(traceListener);
            PresentationTraceSources.MarkupSource.Switch.Level = lev;
            PresentationTraceSources.MarkupSource.Listeners.Add(traceListener);
            PresentationTraceSources.NameScopeSource.Switch.Level = lev;
            PresentationTraceSources.NameScopeSource.Listeners.Add(traceListener);
            PresentationTraceSources.ResourceDictionarySource.Switch.Level = lev;
            PresentationTraceSources.ResourceDictionarySource.Listeners.Add(traceListener);
            PresentationTraceSources.RoutedEventSource.Switch.Level = lev;
            PresentationTraceSources.RoutedEventSource.Listeners.Add(traceListener);
            PresentationTraceSources.ShellSource.Switch.Level = lev;
            PresentationTraceSources.ShellSource.Listeners.Add(traceListener);
        }
    }
}
