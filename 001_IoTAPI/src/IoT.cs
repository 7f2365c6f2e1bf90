/*
 * Wraps a REST API for cloud "things" and their properties. It can fetch a client-credentials
 * access token, list things, list a thing's properties, read one property's time series, and
 * create a property. Each data method first calls GetTokenAsync with the fields of a Credentials
 * object. It then uses a fresh HttpClient carrying a bearer token and an X-Organization header
 * taken from organization_id, and returns a tuple ending in a readable message. Failures come back
 * as null data plus that message rather than as exceptions. The only shared state is the static
 * BaseAddress, which is read each time a URL is built.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IoT_API
{
    /// <summary>
    /// The nested classes are plain JSON shapes that Newtonsoft fills by matching property or field
    /// names exactly, so their snake_case names have to stay as the server spells them.
    /// </summary>
    public class IoT
    {
        /// <summary>
        /// Base address every request is sent to; point it at another server to use that one.
        /// </summary>
        public static string BaseAddress = "https://api2.arduino.cc";

        /// <summary>
        /// GetTokenAsync sends client_id and client_secret; organization_id is not sent for the
        /// token and is only used as the X-Organization header on later requests.
        /// </summary>
        public class Credentials
        {
            public string client_id;
            public string client_secret;
            public string organization_id;

            public Credentials(string client_id, string client_secret, string organization_id)
            {
                this.client_id = client_id;
                this.client_secret = client_secret;
                this.organization_id = organization_id;
            }
        }

        /// <summary>
        /// Only access_token is read by the code below; token_type and expires_in are filled but
        /// never consulted, so every data method requests a new token instead of reusing one.
        /// </summary>
        public class TokenResponse
        {
            public string access_token { get; set; }
            public string token_type { get; set; }
            public int expires_in { get; set; }
        }

        public class Thing
        {
            public string id { get; set; }
            public string name { get; set; }
            public DateTime created_at { get; set; }
            public DateTime updated_at { get; set; }
        }

        /// <summary>
        /// This type serves both as the element type of GetVariablesAsync's result and as the
        /// parsed reply of CreateVariable.
        /// </summary>
        public class Property
        {
            public string id { get; set; }
            public string name { get; set; }
            public string type { get; set; }
            public string permission { get; set; }
            public string update_strategy { get; set; }
            public string variable_name { get; set; }
            public bool persist { get; set; }
            public DateTime created_at { get; set; }
            public DateTime updated_at { get; set; }
        }

        /// <summary>
        /// The constructor stores the caller's lists themselves, not copies, so later changes to
        /// those lists show through these fields.
        /// </summary>
        public class ThingsAndVariables
        {
            public List<string> things_ids;
            public List<string> things_names;
            public List<List<string>> variables_ids;
            public List<List<string>> variables_names;
            public ThingsAndVariables(List<string> things_id, List<string> things_names, List<List<string>> variables_ids, List<List<string>> variables_names)
            {
                this.things_ids = things_id;
                this.things_names = things_names;
                this.variables_ids = variables_ids;
                this.variables_names = variables_names;
            }
        }

        /// <summary>
        /// The time-series reply is expected to be a JSON object whose "data" array holds the
        /// points; a missing array leaves data null.
        /// </summary>
        public class TimeSeriesData
        {
            public List<DataPoint> data { get; set; }
        }

        public class DataPoint
        {
            public DateTime time { get; set; }
            /// <summary>
            /// Typed as object because the JSON value may be a number, string or other token;
            /// GetVariableDataAsync turns it into a double through its string form.
            /// </summary>
            public object value { get; set; }
        }

        /// <summary>
        /// Posts a form-encoded client-credentials grant. On success it returns a Credentials
        /// rebuilt from the three inputs plus the token. Status is always exactly "Success" or
        /// "Fail", and the other methods test for the literal "Fail".
        /// </summary>
        public static async Task<(Credentials credentials, string token, string status)> GetTokenAsync(string client_id, string client_secret, string organization)
        {
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    string url = $"{BaseAddress}/iot/v1/clients/token";
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("grant_type", "client_credentials"),
                        new KeyValuePair<string, string>("client_id", client_id),
                        new KeyValuePair<string, string>("client_secret", client_secret),
                        new KeyValuePair<string, string>("audience", "https://api2.arduino.cc/iot")
                    });

                    // A non-success status skips the parsing block and falls through to the "Fail"
                    // result below.
                    var response = await httpClient.PostAsync(url, content);

                    if (response.IsSuccessStatusCode)
                    {
                        string responseContent = await response.Content.ReadAsStringAsync();
                        var tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(responseContent);
                        // A success reply whose body parses to null or carries an empty token is
                        // also treated as a failure.
                        if (tokenResponse != null && !string.IsNullOrEmpty(tokenResponse.access_token))
                        {

                            var credentials = new Credentials(client_id, client_secret, organization);


                            // Return all three values
                            return (credentials, tokenResponse.access_token, "Success");
                        }
                    }
                    return (null, null, "Fail");
                }
            }
            catch (Exception)
            {
                // Network errors, JSON errors and bad status codes all collapse into the same
                // "Fail", so callers cannot tell them apart.
                return (null, null, "Fail");
            }
        }

        /// <summary>
        /// Returns null things on any failure and an empty list when the call worked but nothing
        /// came back, which lets callers separate "none" from "error".
        /// </summary>
        public static async Task<(List<Thing> things, string message)> GetThingsAsync(Credentials credentials)
        {
            try
            {
                // Get access token first
                var tokenResult = await GetTokenAsync(credentials.client_id, credentials.client_secret, credentials.organization_id);
                // The token's failure reason is dropped here, so every token problem reads as the
                // same message.
                if (tokenResult.status == "Fail")
                {
                    return (null, "Failed to get access token");
                }

                string accessToken = tokenResult.token;
                using (HttpClient httpClient = new HttpClient())
                {
                    // Set up authorization header
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                    // Arduino IoT Cloud API endpoint for getting things
                    string url = $"{BaseAddress}/iot/v2/things";

                    // Remove clears any earlier value so the following Add leaves exactly one
                    // X-Organization value; on a new client it simply finds nothing to remove.
                    httpClient.DefaultRequestHeaders.Remove("X-Organization");
                    httpClient.DefaultRequestHeaders.Add("X-Organization", credentials.organization_id);

                    var response = await httpClient.GetAsync(url);

                    if (!response.IsSuccessStatusCode)
                    {
                        return (null, $"Failed to get things: {response.StatusCode}");
                    }

                    string responseContent = await response.Content.ReadAsStringAsync();
                    var things = JsonConvert.DeserializeObject<List<Thing>>(responseContent);

                    // A JSON null body and an empty array both give an empty list with the "No
                    // things found" message.
                    if (things == null || things.Count == 0)
                    {
                        return (new List<Thing>(), "No things found");
                    }

                    return (things, $"Successfully retrieved {things.Count} things");
                }
            }
            catch (Exception ex)
            {
                return (null, $"Error retrieving things: {ex.Message}");
            }
        }

        /// <summary>
        /// thing_id is placed into the URL path without escaping, so it must already be a valid
        /// path segment.
        /// </summary>
        public static async Task<(List<Property> variables, string message)> GetVariablesAsync(Credentials credentials, string thing_id)
        {
            try
            {
                // Get access token first
                var tokenResult = await GetTokenAsync(credentials.client_id, credentials.client_secret, credentials.organization_id);
                if (tokenResult.status == "Fail")
                {
                    return (null, "Failed to get access token");
                }

                string accessToken = tokenResult.token;

                using (HttpClient httpClient = new HttpClient())
                {
                    // Set up authorization header
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                    httpClient.DefaultRequestHeaders.Remove("X-Organization");
                    httpClient.DefaultRequestHeaders.Add("X-Organization", credentials.organization_id);

                    // Arduino IoT Cloud API endpoint for getting variables of a thing
                    string url = $"{BaseAddress}/iot/v2/things/{thing_id}/properties";

                    var response = await httpClient.GetAsync(url);

                    if (!response.IsSuccessStatusCode)
                    {
                        return (null, $"Failed to get variables: {response.StatusCode}");
                    }

                    string responseContent = await response.Content.ReadAsStringAsync();
                    var variables = JsonConvert.DeserializeObject<List<Property>>(responseContent);

                    // As in GetThingsAsync, an empty or null body is a success with an empty list,
                    // not a failure.
                    if (variables == null || variables.Count == 0)
                    {
                        return (new List<Property>(), "No variables found for this thing");
                    }

                    return (variables, $"Successfully retrieved {variables.Count} variables");
                }
            }
            catch (Exception ex)
            {
                return (null, $"Error retrieving variables: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns three parallel lists with one entry per data point, in the order the server sent
        /// them. startTime and endTime are put into the query string unencoded, so their format is
        /// whatever the server accepts. All three lists are null on failure.
        /// </summary>
        public static async Task<(List<double> values, List<string> timeStamps, List<double> sinceStart, string message)> GetVariableDataAsync(Credentials credentials, string thing_id, string variables_id, string startTime, string endTime)
        {
            try
            {
                // Get access token first
                var tokenResult = await GetTokenAsync(credentials.client_id, credentials.client_secret, credentials.organization_id);
                if (tokenResult.status == "Fail")
                {
                    return (null, null, null, "Failed to get access token");
                }

                string accessToken = tokenResult.token;

                using (HttpClient httpClient = new HttpClient())
                {
                    // Set up authorization header
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                    httpClient.DefaultRequestHeaders.Remove("X-Organization");
                    httpClient.DefaultRequestHeaders.Add("X-Organization", credentials.organization_id);

                    // Arduino IoT Cloud API endpoint for getting data of a variable
                    string url = $"{BaseAddress}/iot/v2/things/{thing_id}/properties/{variables_id}/timeseries?from={startTime}&to={endTime}";

                    var response = await httpClient.GetAsync(url);

                    if (response.IsSuccessStatusCode)
                    {
                        string responseContent = await response.Content.ReadAsStringAsync();

                        // Parse the time series data
                        var timeSeriesData = JsonConvert.DeserializeObject<TimeSeriesData>(responseContent);

                        List<double> values = new List<double>();
                        List<string> timeStamps = new List<string>();
                        List<double> sinceStart = new List<double>();

                        // When data is missing or empty the lists stay empty and the result still
                        // counts as a success, reporting 0 data points.
                        if (timeSeriesData?.data != null && timeSeriesData.data.Count > 0)
                        {
                            DateTime? baseTime = null;

                            foreach (var dataPoint in timeSeriesData.data)
                            {
                                // Handle value - it might be different types
                                if (dataPoint.value != null)
                                {
                                    // ToString and TryParse both use the current culture, so a
                                    // number such as 21.5 comes back as 21.5. A value such as true
                                    // or "on" fails to parse and is stored as 0, which cannot be
                                    // told apart from a real zero.
                                    if (double.TryParse(dataPoint.value.ToString(), out double val))
                                    {
                                        values.Add(val);
                                    }
                                    else
                                    {
                                        values.Add(0); // Default value
                                    }
                                }
                                else
                                {
                                    values.Add(0);
                                }

                                // Format timestamp
                                timeStamps.Add(dataPoint.time.ToString("yyyy-MM-dd HH:mm:ss"));

                                // Calculate seconds since start
                                if (!baseTime.HasValue)
                                {
                                    // Offsets are measured from the first returned point, not from
                                    // startTime. Points at 10:00:00, 10:00:30 and 10:02:00 give 0,
                                    // 30 and 120. Points that arrive out of order would give
                                    // negative values.
                                    baseTime = dataPoint.time;
                                    sinceStart.Add(0);
                                }
                                else
                                {
                                    var timeSpan = dataPoint.time - baseTime.Value;
                                    sinceStart.Add(timeSpan.TotalSeconds);
                                }
                            }
                        }

                        return (values, timeStamps, sinceStart, $"Successfully retrieved {values.Count} data points");
                    }

                    // The reason phrase may be null, which leaves the text after the dash empty.
                    return (null, null, null, $"Error fetching variable data: {response.StatusCode} - {response.ReasonPhrase}");
                }
            }
            catch (Exception ex)
            {
                return (null, null, null, $"Error fetching variable data: {ex.Message}");
            }
        }

        /// <summary>
        /// Sends a PUT to the thing's properties collection to create a FLOAT, READ_ONLY,
        /// ON_CHANGE, persisted property. variable_name is used as both its display name and its
        /// variable name. Returns the server's Property on success and null with a message
        /// otherwise.
        /// </summary>
        public static async Task<(Property property, string message)> CreateVariable(
            Credentials credentials,
            string thing_id,
            string variable_name)
        {
            try
            {
                // Get access token first
                var tokenResult = await GetTokenAsync(
                    credentials.client_id,
                    credentials.client_secret,
                    credentials.organization_id);

                if (tokenResult.status == "Fail")
                {
                    return (null, "Failed to get access token");
                }

                string accessToken = tokenResult.token;

                using (HttpClient httpClient = new HttpClient())
                {
                    // Arduino IoT Cloud API endpoint for creating a property
                    string url = $"{BaseAddress}/iot/v2/things/{thing_id}/properties";

                    // Prepare the request body
                    var requestBody = new
                    {
                        name = variable_name,
                        type = "FLOAT",
                        permission = "READ_ONLY",
                        update_strategy = "ON_CHANGE",
                        variable_name = variable_name,
                        persist = true
                    };

                    // Newtonsoft serializes the anonymous object with its member names as the JSON
                    // keys, so those names must match the fields the server expects.
                    string jsonBody = JsonConvert.SerializeObject(requestBody);

                    // Create the HttpRequestMessage with headers on it
                    using (var request = new HttpRequestMessage(HttpMethod.Put, url))
                    {
                        // Set the content
                        request.Content = new StringContent(jsonBody, System.Text.Encoding.UTF8);
                        // StringContent starts with a text/plain content type; this replaces it
                        // with application/json without a charset parameter.
                        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                        // Set headers per-request
                        request.Headers.TryAddWithoutValidation("Authorization", $"Bearer {accessToken}");
                        // Unlike the other methods, the auth and organization headers are set on
                        // this request instead of on the client, with the same effect because the
                        // client sends only this one request.
                        request.Headers.TryAddWithoutValidation("X-Organization", credentials.organization_id);
                        request.Headers.TryAddWithoutValidation("Accept", "application/json");

                        var response = await httpClient.SendAsync(request);

                        if (response.IsSuccessStatusCode)
                        {
                            string responseContent = await response.Content.ReadAsStringAsync();
                            // If the success body is the JSON literal null, property is null even
                            // though the message reports success.
                            var property = JsonConvert.DeserializeObject<Property>(responseContent);

                            return (property, $"Variable '{variable_name}' created successfully!");
                        }

                        // Handle error response
                        string errorContent = await response.Content.ReadAsStringAsync();
                        return (null,
                            $"Error creating variable '{variable_name}': {response.StatusCode} - {errorContent}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is kept; the exception type and stack are dropped.
                return (null, $"Exception creating variable '{variable_name}': {ex.Message}");
            }
        }
    }

}
