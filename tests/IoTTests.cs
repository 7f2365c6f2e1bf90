/*
 * Tests the IoT client against a local CloudServer that serves sample-data.json. The tests cover
 * tokens, listing things and variables, reading a time series, creating a variable, and failure
 * results. The constructor lets the OS pick a free loopback port by binding a listener to port 0,
 * releases the port, and starts the server on it. It then points the static IoT.BaseAddress at
 * that server. Dispose stops the server after each test, so a variable created in one test does
 * not carry over to the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using IoT_API;
using IoTCloud;
using Xunit;

namespace Tests
{
    public class IoTTests : IDisposable
    {
        /// <summary>
        /// These are the identifiers of the greenhouse thing and of its temperature and fan
        /// properties in the sample data.
        /// </summary>
        private const string Greenhouse = "4f1d2c6e-0001-4000-8000-000000000001";
        private const string Temperature = "9a7b0c1d-0001-4000-8000-000000000011";
        private const string Fan = "9a7b0c1d-0001-4000-8000-000000000012";
        private readonly CloudServer server;
        private readonly IoT.Credentials credentials = new IoT.Credentials("demo-client", "demo-secret", "demo-org");

        public IoTTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Reads back the port that the OS assigned to the probe listener.
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            // Stopping the probe frees the port so the server can bind to it.
            probe.Stop();
            server = new CloudServer(Path.Combine(AppContext.BaseDirectory, "sample-data.json"), port);
            IoT.BaseAddress = server.BaseAddress;
        }

        public void Dispose()
        {
            server.Dispose();
        }

        [Fact]
        public async Task TokenIsIssuedOnlyForTheRightSecret()
        {
            var good = await IoT.GetTokenAsync("demo-client", "demo-secret", "demo-org");
            Assert.Equal("Success", good.status);
            Assert.False(string.IsNullOrEmpty(good.token));
            Assert.Equal("demo-org", good.credentials.organization_id);

            var bad = await IoT.GetTokenAsync("demo-client", "wrong", "demo-org");
            // A refused secret gives null credentials, a null token and the status "Fail".
            Assert.Equal((null, null, "Fail"), (bad.credentials, bad.token, bad.status));
        }

        [Fact]
        public async Task ThingsAndVariablesAreListed()
        {
            var things = await IoT.GetThingsAsync(credentials);
            // Things come back in the order the sample data lists them.
            Assert.Equal(new[] { "Greenhouse", "Weather station" }, things.things.Select(t => t.name));

            var variables = await IoT.GetVariablesAsync(credentials, Greenhouse);
            Assert.Equal(new[] { "temperature", "fan" }, variables.variables.Select(v => v.variable_name));
            Assert.Equal("FLOAT", variables.variables[0].type);

            var none = await IoT.GetVariablesAsync(credentials, things.things[1].id);
            Assert.Empty(none.variables);
        }

        [Fact]
        public async Task TimeSeriesKeepsTheRangeInTimeOrder()
        {
            var data = await IoT.GetVariableDataAsync(credentials, Greenhouse, Temperature, "2024-05-01T10:00:00Z", "2024-05-01T11:00:00Z");
            // Only the samples inside the hour are returned, in time order.
            Assert.Equal(new[] { 21.5, 21.75, 22.4 }, data.values);
            Assert.Equal(new[] { "2024-05-01 10:00:00", "2024-05-01 10:00:30", "2024-05-01 10:01:15" }, data.timeStamps);
            // sinceStart holds seconds from the first sample: 30 for the second sample and 75 for
            // the third.
            Assert.Equal(new[] { 0.0, 30, 75 }, data.sinceStart);

            // Booleans are not numbers and come back as 0
            var fan = await IoT.GetVariableDataAsync(credentials, Greenhouse, Fan, "2024-05-01T00:00:00Z", "2024-05-02T00:00:00Z");
            // Both fan samples in the range read as 0.
            Assert.Equal(new[] { 0.0, 0.0 }, fan.values);
        }

        [Fact]
        public async Task CreatedVariableIsReturnedAndListed()
        {
            var created = await IoT.CreateVariable(credentials, Greenhouse, "humidity");
            Assert.Equal("Variable 'humidity' created successfully!", created.message);
            // A new variable is given FLOAT type and READ_ONLY permission.
            Assert.Equal(("humidity", "FLOAT", "READ_ONLY"), (created.property.name, created.property.type, created.property.permission));

            var variables = (await IoT.GetVariablesAsync(credentials, Greenhouse)).variables;
            // The created id must show up in a fresh listing, so the server keeps the new
            // variable.
            Assert.Contains(variables, v => v.id == created.property.id && v.variable_name == "humidity");
        }

        [Fact]
        public async Task FailuresAreReported()
        {
            var unknown = await IoT.GetVariablesAsync(credentials, "no-such-thing");
            Assert.Null(unknown.variables);
            // The message carries the HTTP status name.
            Assert.Equal("Failed to get variables: NotFound", unknown.message);

            var data = await IoT.GetVariableDataAsync(credentials, Greenhouse, "no-such-property", "2024-05-01T00:00:00Z", "2024-05-02T00:00:00Z");
            // An unknown property gives null values.
            Assert.Null(data.values);

            var wrong = new IoT.Credentials("demo-client", "wrong", "demo-org");
            // A failed token exchange yields a null result together with the token message.
            Assert.Equal((null, "Failed to get access token"), await IoT.GetThingsAsync(wrong));
        }
    }
}
