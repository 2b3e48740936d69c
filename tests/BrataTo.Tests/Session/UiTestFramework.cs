using BrataTo.Tests.Session;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: Xunit.TestFramework("BrataTo.Tests.Session.UiTestFramework", "BrataTo.Tests")]

namespace BrataTo.Tests.Session
{
    /// <summary>
    /// xunit's own framework, which first starts the tests' UI thread (see UiThread.Start).
    /// </summary>
    public class UiTestFramework : XunitTestFramework
    {
        public UiTestFramework(IMessageSink messageSink) : base(messageSink)
        {
            UiThread.Start();
        }
    }
}
