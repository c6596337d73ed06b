// Stand-in for Serilog.Sinks.RichTextBox.WinForms.Colored, which no registry serves: each event is
// formatted with the output template and appended to the RichTextBox on the thread that owns it.
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;

namespace Serilog.Sinks.RichTextBoxForms
{
    public static class RichTextBoxSinkExtensions
    {
        public static LoggerConfiguration RichTextBox(this LoggerSinkConfiguration sinkConfiguration, RichTextBox richTextBoxControl,
            string outputTemplate = "{Timestamp:HH:mm:ss} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
            LogEventLevel restrictedToMinimumLevel = LogEventLevel.Verbose)
        {
            // The text is appended plain, without the colour theme that the Colored package
            // applies to the parts of each event.
            return sinkConfiguration.Sink(new RichTextBoxSink(richTextBoxControl, new MessageTemplateTextFormatter(outputTemplate)), restrictedToMinimumLevel);
        }
    }

    public class RichTextBoxSink(RichTextBox richTextBox, MessageTemplateTextFormatter formatter) : ILogEventSink
    {
        public void Emit(LogEvent logEvent)
        {
            var writer = new StringWriter();
            formatter.Format(logEvent, writer);
            string text = writer.ToString();
            if (richTextBox.IsDisposed) return;
            if (richTextBox.IsHandleCreated)
            {
                richTextBox.BeginInvoke((MethodInvoker)(() => richTextBox.AppendText(text)));
            }
            else
            {
                lock (richTextBox) richTextBox.AppendText(text);
            }
        }
    }
}
