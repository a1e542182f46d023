/*
 * Exercises the EMS client against a local server that records the requests it receives and can
 * push messages to consumers. The alert test follows the adapter's calls in order: factory,
 * connection, session, queue, consumer, listeners, then Start. It then checks both what the server
 * recorded and what the listener got. Other tests cover fallover across a URL pair, connection
 * failures, factory serialization, and how message selectors are validated and encoded before they
 * are sent.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using TIBCO.EMS;
using Xunit;

namespace ActiveTraderPro.Tests.Ems
{
    public class ConnectionTests
    {
        /// <summary>
        /// Serves as both message listener and exception listener; OnMessage stores the message and
        /// sets Got so the test thread can wait for delivery, and exceptions are ignored.
        /// </summary>
        private class Listener : IMessageListener, IExceptionListener
        {
            public readonly ManualResetEvent Got = new ManualResetEvent(false);
            public Message Message;

            public void OnMessage(Message message)
            {
                Message = message;
                // the alerts adapter acknowledges one-time alerts itself
                message.Acknowledge();
                Got.Set();
            }

            public void OnException(EMSException exception)
            {
            }
        }

        /// <summary>
        /// Binds to port 0 so the OS picks an unused port, reads it, then releases it; tests use
        /// the result as an address where nothing is expected to listen.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void QueueConsumerReceivesAPushedAlertAndAcknowledgesIt()
        {
            using (var server = new FakeEmsServer())
            {
                // the same calls the alerts adapter makes
                var factory = new ConnectionFactory();
                factory.SetServerUrl(server.Url);
                factory.SetReconnAttemptCount(4);
                factory.SetReconnAttemptDelay(5000);
                Connection connection = factory.CreateConnection("user1", "secret");
                // With explicit dups-ok acknowledgement, the Acknowledge call in the listener
                // produces the batched acknowledgement checked further down.
                Session session = connection.CreateSession(false, Session.EXPLICIT_CLIENT_DUPS_OK_ACKNOWLEDGE);
                Destination queue = session.CreateQueue("Q.ALERT.TEST");
                MessageConsumer consumer = session.CreateConsumer(queue);
                var listener = new Listener();
                consumer.MessageListener = listener;
                connection.ExceptionListener = listener;
                connection.Start();

                // WaitFor blocks until the server has recorded a request under the given number
                // and returns it; the first carries the user name and the second names the queue.
                Assert.Equal("user1", server.WaitFor(12).GetStringProperty("user"));
                Assert.Equal(FakeEmsServer.SessionId, session.SessID);
                Assert.Equal("Q.ALERT.TEST", server.WaitFor(21).GetStringProperty("dest"));

                var alert = new TextMessage(null, "<ALERT/>");
                alert.SetIntProperty("JMS_FENS_DIS_FLAG", 1);
                alert.Timestamp = 1368523815123L;
                // The 9 given to Push reappears as the sequence byte in the acknowledgement, next
                // to the consumer id.
                server.Push(alert, 9);

                Assert.True(listener.Got.WaitOne(10000));
                var received = Assert.IsType<TextMessage>(listener.Message);
                Assert.Equal("<ALERT/>", received.Text);
                Assert.Equal(1, received.GetIntProperty("JMS_FENS_DIS_FLAG"));
                // The int property and the millisecond timestamp must survive delivery unchanged.
                Assert.Equal(1368523815123L, received.Timestamp);

                // the explicit dups-ok acknowledgement goes out as a batch of (consumer, sequence)
                Message ack = server.WaitFor(9, m => m.GetObjectProperty("seqs") != null);
                Assert.Equal(new byte[] { (byte)FakeEmsServer.ConsumerId, 9 }, (byte[])ack.GetObjectProperty("seqs"));

                connection.Close();
                Assert.True(connection.IsClosed);
                // Closing has also sent a request, which the server records under 13.
                Assert.True(server.Received(13));
            }
        }

        [Fact]
        public void FaultTolerantUrlPairFallsOverToTheServerThatAnswers()
        {
            using (var server = new FakeEmsServer())
            {
                string dead = "tcp://127.0.0.1:" + FreePort();
                // A comma-separated pair lists servers in order; nothing listens on the first, so
                // the connection must settle on the second, as ActiveURL shows.
                var factory = new ConnectionFactory(dead + "," + server.Url);

                Connection connection = factory.CreateConnection();

                Assert.Equal(server.Url, connection.ActiveURL);
                connection.Close();
            }
        }

        [Fact]
        public void CreateConnectionFailsWithEMSExceptionWhenNothingListens()
        {
            var factory = new ConnectionFactory("tcp://127.0.0.1:" + FreePort());

            Assert.Throws<EMSException>(() => factory.CreateConnection("user", "pwd"));
            // A port that is not a number fails the same way as a closed one, with EMSException
            // rather than a parsing exception.
            Assert.Throws<EMSException>(() => new ConnectionFactory("tcp://127.0.0.1:notaport").CreateConnection());
        }

        [Fact]
        public void SerializedFactoryIsRestoredWithItsUrlClientIdAndProperties()
        {
            var factory = new ConnectionFactory("tcp://127.0.0.1:7222", "client1");
            factory.SetReconnAttemptCount(4);
            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();
            // A BinaryFormatter round trip must keep the URL, the client ID and the reconnect
            // attempt count, which the factory stores in Properties.
            formatter.Serialize(stream, factory);
            stream.Position = 0;

            var restored = (ConnectionFactory)formatter.Deserialize(stream);

            Assert.Equal("tcp://127.0.0.1:7222", restored.Url);
            Assert.Equal("client1", restored.ClientID);
            Assert.Equal(4, restored.Properties[Tibems.FACTORY_RECONNECT_ATTEMPT_COUNT]);
        }

        [Fact]
        public void SelectorsAreParsedAndSentOrRejectedBeforeAnyRequest()
        {
            using (var server = new FakeEmsServer())
            {
                Connection connection = new ConnectionFactory(server.Url).CreateConnection();
                Session session = connection.CreateSession(false, Session.AUTO_ACKNOWLEDGE);
                Queue queue = session.CreateQueue("Q.SEL");
                // One selector combines BETWEEN, NOT, LIKE with ESCAPE, IN, IS NULL and
                // arithmetic, so a single consumer request covers all these forms.
                const string selector =
                    "(price BETWEEN 10 AND 20.5 OR NOT urgent) AND name LIKE 'A\\_%' ESCAPE '\\' " +
                    "AND region IN ('EU', 'US') AND note IS NULL AND qty * 2 > 3";

                session.CreateConsumer(queue, selector);

                Message request = server.WaitFor(21);
                // The consumer request carries the selector text unchanged plus a non-empty
                // encoded form.
                Assert.Equal(selector, request.GetStringProperty("selector"));
                Assert.NotEmpty((byte[])request.GetObjectProperty("selbytes"));

                // Malformed selectors throw InvalidSelectorException from CreateConsumer itself: a
                // missing operand, LIKE against a number, and an unclosed parenthesis.
                Assert.Throws<InvalidSelectorException>(() => session.CreateConsumer(queue, "price >"));
                Assert.Throws<InvalidSelectorException>(() => session.CreateConsumer(queue, "name LIKE 5"));
                Assert.Throws<InvalidSelectorException>(() => session.CreateConsumer(queue, "(a = 1"));
                connection.Close();
            }
        }

        [Fact]
        public void ConstantNumericSelectorsFoldToTheirRealValue()
        {
            using (var server = new FakeEmsServer())
            {
                Connection connection = new ConnectionFactory(server.Url).CreateConnection();
                Session session = connection.CreateSession(false, Session.AUTO_ACKNOWLEDGE);
                Queue queue = session.CreateQueue("Q.SEL");
                // Creates a consumer and returns the encoded selector the server got; the
                // predicate picks the request for this exact selector out of all the Q.SEL
                // consumer requests.
                Func<string, byte[]> sent = selector =>
                {
                    session.CreateConsumer(queue, selector);
                    return (byte[])server.WaitFor(21, m => m.GetStringProperty("selector") == selector)
                        .GetObjectProperty("selbytes");
                };
                // The encodings of a constant true selector and a constant false selector serve as
                // references that every other constant selector must match byte for byte.
                byte[] isTrue = sent("1 = 1");
                byte[] isFalse = sent("1 = 2");

                Assert.Equal(isFalse, sent("2 = 1.5"));
                Assert.Equal(isTrue, sent("2 > 1.5"));
                Assert.Equal(isTrue, sent("1 + 0.5 = 1.5"));
                // -0x10 is hexadecimal for -16, which is below 0; in the next line, the leading
                // zero makes 010 octal, so -010 equals -8.
                Assert.Equal(isTrue, sent("-0x10 < 0"));
                Assert.Equal(isTrue, sent("-010 = -8"));
                connection.Close();
            }
        }
    }
}
