namespace LanriTo.Pushover.Tests {
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using PushoverApi;
    using Xunit;

    /// <summary>
    /// Every test that sets Pushover.ApiUrl, run one at a time against the in-process stand-in
    /// </summary>
    public class PushoverTests {

        /// <summary>
        /// Static initializers run in textual order, so prefix must stay above api; swapped, the
        /// server would be built with a null prefix.
        /// </summary>
        private static readonly string prefix = _free_prefix();
        private static readonly PushoverApiServer api = new PushoverApiServer(prefix);

        public PushoverTests() {
            Pushover.ApiUrl = prefix + "1/messages.json";
        }

        private static string _free_prefix() {
            // Port 0 lets the operating system pick an unused port, which is read back and then
            // freed so HttpListener can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        /// <summary>
        /// The last accepted form as "field=value" pairs in the order they were posted
        /// </summary>
        private static string _last_sent() {
            // Last() throws when nothing has been accepted yet.
            var form = api.Received.Last();
            // AllKeys keeps the posted order, so the string checks field order as well as values,
            // e.g. "token=app&user=usr&message=hello".
            return string.Join("&", form.AllKeys.Select(key => key + "=" + form[key]));
        }

        [Fact]
        public void MessageSendsOnlyTheRequiredFields() {
            Assert.True(Pushover.SendNotification("app", "usr", "hello", out Exception except));
            Assert.Null(except);
            Assert.Equal("token=app&user=usr&message=hello", _last_sent());
        }

        [Fact]
        public void MessageAndSoundSendsTheSoundName() {
            Assert.True(Pushover.SendNotification("app", "usr", "hello", PushoverSound.CashRegister, out Exception except));
            Assert.Null(except);
            Assert.Equal("token=app&user=usr&message=hello&sound=cashregister", _last_sent());
        }

        [Fact]
        public void TitleAndMessageSendsTheTitle() {
            Assert.True(Pushover.SendNotification("app", "usr", "Title", "hello", out Exception except));
            Assert.Null(except);
            Assert.Equal("token=app&user=usr&message=hello&title=Title", _last_sent());
        }

        [Fact]
        public void TitleMessageAndSoundSendsTitleAndSound() {
            Assert.True(Pushover.SendNotification("app", "usr", "Title", "hello", PushoverSound.PianoBar, out Exception except));
            Assert.Null(except);
            Assert.Equal("token=app&user=usr&message=hello&title=Title&sound=pianobar", _last_sent());
        }

        [Fact]
        public void TitleMessageAndPrioritySendsTheMappedPriority() {
            // The return value is not asserted here; only the error and the posted form are.
            Pushover.SendNotification("app", "usr", "Title", "hello", Priority.High, out Exception except);
            Assert.Null(except);
            Assert.Equal("token=app&user=usr&message=hello&title=Title&priority=1", _last_sent());
        }

        [Fact]
        public void TitleMessagePriorityAndSoundSendsEveryField() {
            Assert.True(Pushover.SendNotification("app", "usr", "Title", "hello", Priority.High, PushoverSound.Siren, out Exception except));
            Assert.Null(except);
            Assert.Equal("token=app&user=usr&message=hello&title=Title&sound=siren&priority=1", _last_sent());
        }

        [Fact]
        public void PrioritiesAreMappedAndEmergencyAddsRetryAndExpire() {
            Pushover.SendNotification("app", "usr", "Title", "hello", Priority.Emergency, out _);
            Assert.Equal("token=app&user=usr&message=hello&title=Title&priority=2&retry=30&expire=10800", _last_sent());
            Assert.True(Pushover.SendNotification("app", "usr", "Title", "hello", Priority.Low, PushoverSound.Pushover, out _));
            Assert.Equal("token=app&user=usr&message=hello&title=Title&sound=pushover&priority=-1", _last_sent());
        }

        [Fact]
        public void SoundNamesAreTheServiceNames() {
            // 99 names no enum member, and the expected sound is "pushover".
            Assert.True(Pushover.SendNotification("app", "usr", "hello", (PushoverSound)99, out _));
            Assert.Equal("pushover", api.Received.Last()["sound"]);
            Assert.True(Pushover.SendNotification("app", "usr", "hello", PushoverSound.SpaceAlarm, out _));
            Assert.Equal("spacealarm", api.Received.Last()["sound"]);
        }

        [Fact]
        public void LongMessageArrivesAsItsFirst512Characters() {
            // 600 characters, so the expected text is 500 'a' followed by 12 'b'.
            string message = new string('a', 500) + new string('b', 100);
            Assert.True(Pushover.SendNotification("app", "usr", message, out _));
            Assert.Equal(message.Substring(0, 512), api.Received.Last()["message"]);
        }

        [Fact]
        public void RefusedRequestIsReturnedOrThrown() {
            Assert.False(Pushover.SendNotification("app", "usr", "", out Exception except));
            Assert.IsType<WebException>(except);
            Assert.Throws<WebException>(() => Pushover.SendNotification("app", "usr", "Title", "", Priority.Normal, out _));
        }
    }
}
