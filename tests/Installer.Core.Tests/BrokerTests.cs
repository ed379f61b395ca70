/*
 * Tests the Broker end to end by running sh commands as RunProgram requests and checking the calls
 * that a recording IBrokerUser receives and the results it keeps. Most tests build a
 * setup.xml-style page, turn it into a BrokerRequest with BrokerRequestFactory, prepare it with
 * SetReadyExecuteRequest and start it with GoExecuteRequest, then block on the user's Completed
 * handle. One test rewrites the Broker.xml beside the Broker assembly that the others read, so
 * tests must not run in parallel.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Installer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Installer.Core.Tests
{
    public class BrokerTests
    {
        /// <summary>
        /// TimeOut is in seconds, because RunRequest waits timeOut * 1000 ms, and 0 means no limit.
        /// The script goes to sh -c inside double quotes, so it must hold none of its own.
        /// </summary>
        private static XElement Step(string uiName, string script, int timeOut)
        {
            return new XElement("RunProgram",
                new XAttribute("UIName", uiName),
                new XAttribute("TimeOut", timeOut),
                new XAttribute("Program", "sh"),
                new XAttribute("Arguments", "-c \"" + script + "\""));
        }

        /// <summary>
        /// Runs the steps as the uninstall page does: a setup.xml page read by BrokerRequestFactory, then the Broker.
        /// </summary>
        private static RecordingBrokerUser RunPage(RecordingBrokerUser user, params XElement[] steps)
        {
            XElement page = new XElement("Page", new XAttribute("Name", "UninstallPage"),
                new XElement("PresetRequestList", steps));
            XElement brokerRequest = BrokerRequestFactory.ReadPresetRequestList(
                new XElement("InstallGlobal", new XAttribute("globalAction", "Uninstall")), page);
            object reqList;
            user.Broker.SetReadyExecuteRequest(brokerRequest, out reqList);
            // A 0 here would mean the list was empty or another run was still going, so no run
            // would start.
            Assert.NotEqual(0, user.Broker.GoExecuteRequest(reqList));
            return user;
        }

        private static void WaitForEnd(RecordingBrokerUser user)
        {
            // Bounds the wait so that a run that never ends fails the test instead of hanging it.
            Assert.True(user.Completed.WaitOne(TimeSpan.FromSeconds(20)), "the run did not end");
        }

        [Fact]
        public void RunsPageListInOrderAndReportsEachStep()
        {
            RecordingBrokerUser user = new RecordingBrokerUser();
            XElement page = new XElement("Page", new XAttribute("Name", "UninstallPage"),
                new XElement("PresetRequestList",
                    Step("First", "echo one; echo two", 10),
                    Step("Second", "exit 0", 0)));
            XElement brokerRequest = BrokerRequestFactory.ReadPresetRequestList(
                new XElement("InstallGlobal", new XAttribute("globalAction", "Uninstall")), page);
            object reqList;

            XElement requestList = user.Broker.SetReadyExecuteRequest(brokerRequest, out reqList);

            // SeqId counts from 1 in list order, and each element's UIName and TimeOut are copied.
            Assert.Equal("<RequestList><Request SeqId=\"1\" UIName=\"First\" TimeOut=\"10\" />"
                + "<Request SeqId=\"2\" UIName=\"Second\" TimeOut=\"0\" /></RequestList>",
                requestList.ToString(SaveOptions.DisableFormatting));
            Assert.NotEqual(0, user.Broker.GoExecuteRequest(reqList));
            WaitForEnd(user);
            // BrokerRequestStart comes only once, before the first request, because only
            // GoExecuteRequest hands StartNextRequest a start element. Each output line of the
            // first step, "one" and "two", becomes a ProgressInfo before that step's
            // RequestComplete. Animation is the ProgressBar that Broker.xml gives RunProgram.
            Assert.Equal(new[]
                {
                    "<BrokerRequestStart><Request RequestID=\"1\" /><Request RequestID=\"2\" /></BrokerRequestStart>",
                    "<RequestStart RequestID=\"1\"><Request ProgressBar=\"Animation\" /></RequestStart>",
                    "<ProgressInfo RequestID=\"1\" ProgressInfo=\"one\" />",
                    "<ProgressInfo RequestID=\"1\" ProgressInfo=\"two\" />",
                    "RequestComplete 1 Completed",
                    "<RequestStart RequestID=\"2\"><Request ProgressBar=\"Animation\" /></RequestStart>",
                    "RequestComplete 2 Completed",
                    "<BrokerRequestComplete />",
                }, user.Calls);
            // BrokerRequestFactory adds its own copy of InstallGlobal to each request, so every
            // result's element still carries globalAction.
            Assert.All(user.Results, r => Assert.Equal("Uninstall",
                (string)r.RequestElement.Element("InstallGlobal").Attribute("globalAction")));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        [InlineData(null)]
        public void FailedStepAsksWhetherToGoOn(bool? answer)
        {
            RecordingBrokerUser user = new RecordingBrokerUser();
            user.ContinueOnFail = answer;

            WaitForEnd(RunPage(user, Step("Fails", "exit 3", 0), Step("Next", "exit 0", 0)));

            Assert.Equal(RequestResultState.Failed, user.Results[0].Result);
            Assert.Contains("exit code 3", user.Results[0].Reason);
            // The calls are BrokerRequestStart, RequestStart and RequestComplete, and then the
            // prompt at index 3. No ProgressInfo comes between them because exit 3 writes nothing.
            Assert.Equal("PromptContinueNextRequestOnFail", user.Calls[3]);
            // ExecuteNextRequest resets the flag to false before prompting, so only an explicit
            // true runs the second step. False or null leaves the run ending after one result.
            Assert.Equal(answer == true ? 2 : 1, user.Results.Count);
            Assert.Equal("<BrokerRequestComplete />", user.Calls.Last());
        }

        [Fact]
        public void StepThatOutlivesItsTimeOutIsKilled()
        {
            string marker = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            RecordingBrokerUser user = new RecordingBrokerUser();

            // The 1-second limit runs out while sh sleeps for 2 seconds. The wait then returns
            // false, the result is TimeOut, and the canceled token makes RunProgram kill the
            // process.
            WaitForEnd(RunPage(user, Step("Slow", "sleep 2; echo late > " + marker, 1)));

            Assert.Equal(RequestResultState.TimeOut, user.Results.Single().Result);
            // Sleeping 2.5 seconds passes the point where a surviving shell would have written the
            // marker.
            Thread.Sleep(2500);
            Assert.False(File.Exists(marker), "the program went on after its time-out");
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CancelEndsTheRunningStep(bool wholeRun)
        {
            RecordingBrokerUser user = new RecordingBrokerUser();
            RunPage(user, Step("Long", "echo started; sleep 10", 0), Step("Next", "exit 0", 0));
            // Waiting for the first progress line makes sure the process is running before the
            // cancel.
            Assert.True(user.Progressed.WaitOne(TimeSpan.FromSeconds(10)));

            Assert.Equal(0, user.Broker.GoExecuteRequest(new System.Collections.Generic.List<BrokerRequests.Request>()));
            if (wholeRun)
            {
                user.Broker.Cancel();
            }
            else
            {
                user.Broker.CancelCurrentRequest();
            }
            WaitForEnd(user);

            Assert.Equal(RequestResultState.Canceled, user.Results[0].Result);
            // Cancel sets _canceled, so ExecuteNextRequest starts nothing more.
            // CancelCurrentRequest ends only the current step, and since Canceled is neither
            // Failed nor TimeOut, no prompt comes and the second step runs.
            Assert.Equal(wholeRun ? 1 : 2, user.Results.Count);
        }

        [Theory]
        [InlineData(null, typeof(FileNotFoundException))]
        [InlineData("<Broker><Requests>", typeof(XmlException))]
        [InlineData("<Broker />", typeof(NullReferenceException))]
        public void BadBrokerFileThrowsWhatItsUsersCatch(string content, Type expected)
        {
            // Keeps the real Broker.xml text so that finally can restore it whatever the assertion
            // does.
            string brokerFile = Path.Combine(Path.GetDirectoryName(typeof(Broker).Assembly.Location), "Broker.xml");
            string original = File.ReadAllText(brokerFile);
            try
            {
                File.Delete(brokerFile);
                if (content != null)
                {
                    File.WriteAllText(brokerFile, content);
                }
                object reqList;
                // A deleted file fails in XElement.Load with FileNotFoundException, an unclosed
                // document fails with XmlException, and a Broker element without Requests gets
                // LoadRequestsTag's own NullReferenceException.
                Assert.Throws(expected, () => new RecordingBrokerUser().Broker.SetReadyExecuteRequest(
                    new XElement("BrokerRequest", Step("Step", "exit 0", 0)), out reqList));
            }
            finally
            {
                File.WriteAllText(brokerFile, original);
            }
        }

        [Fact]
        public void UndefinedTagRunAloneEndsFailed()
        {
            RecordingBrokerUser user = new RecordingBrokerUser();
            XElement request = new XElement("NoSuchRequest");
            // RequestExists only looks for the tag among the children of Broker.xml's Requests
            // element.
            Assert.False(user.Broker.RequestExists(request));
            Assert.True(user.Broker.RequestExists(new XElement("RunProgram")));

            // ExecuteRequest wraps the element in a BrokerRequest and starts it. An undefined tag
            // becomes an UndefinedRequest with ProgressBar None, so MultiStep is false.
            Assert.False(user.Broker.ExecuteRequest(request).Single().MultiStep);
            WaitForEnd(user);

            Assert.Equal(RequestResultState.Failed, user.Results.Single().Result);
            Assert.Contains("NoSuchRequest", user.Results.Single().Reason);
        }

        [Fact]
        public void DbConnectionThatCannotOpenEndsFailedWithProviderMessage()
        {
            RecordingBrokerUser user = new RecordingBrokerUser();
            // Port 1 on the loopback address, with Connect Timeout=2, makes Open fail within
            // seconds.
            XElement request = new XElement("VerifyDbConnection", new XAttribute("ConnectionString",
                "server=tcp:127.0.0.1,1;database=master;uid=sa;pwd=x;Connect Timeout=2;"));

            user.Broker.ExecuteRequest(request);
            WaitForEnd(user);

            Assert.Equal(RequestResultState.Failed, user.Results.Single().Result);
            // The exception from Open reaches RunRequest wrapped in an AggregateException, and
            // RunRequest takes its inner message as the reason.
            Assert.Contains("SQL Server", user.Results.Single().Reason);
        }
    }
}
