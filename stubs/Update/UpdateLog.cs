// Stand-in for the maker's updater log (CallaBex.S50.Update.Classes): log4net writes the
// updater's lines to "<title>.log" in the temp folder.
using System.IO;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace CallaBex.S50.Update.Classes
{
    public interface IUpdateLog
    {
        void Configure(string title);
        void Write(string line);
    }

    public class UpdateLog : IUpdateLog
    {
        private ILog _log;

        public void Configure(string title)
        {
            PatternLayout layout = new PatternLayout("%date %message%newline");
            FileAppender appender = new FileAppender { File = Path.Combine(Path.GetTempPath(), title + ".log"), AppendToFile = true, Encoding = Encoding.UTF8, Layout = layout };
            appender.ActivateOptions();
            BasicConfigurator.Configure(LogManager.CreateRepository(title), appender);
            _log = LogManager.GetLogger(title, title);
        }

        public void Write(string line)
        {
            _log.Info(line);
        }
    }
}
