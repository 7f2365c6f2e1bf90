/*
 * Each call returns its result together with a status message, which is printed whether or not the
 * call worked, and the credentials from the token call go into every later call. The run ends with
 * 1 only when no credentials or no things come back; later failures are printed and it still
 * returns 0. The first thing serves both for the data query and for the new variable.
 */
using System;
using System.Threading.Tasks;
using IoT_API;

namespace IoTExample
{
    /// <summary>
    /// Walks through the IoT library: token, things, variables, a variable's data and a new
    /// variable. Arguments: base address, client id, client secret, organization, and optionally
    /// the start and end of the time range.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("usage: IoTExample.exe BASE_ADDRESS CLIENT_ID CLIENT_SECRET ORGANIZATION [FROM TO]");
                return 2;
            }
            IoT.BaseAddress = args[0];
            // Without the optional arguments, a fixed range is used.
            string from = args.Length > 4 ? args[4] : "2024-05-01T00:00:00Z";
            string to = args.Length > 5 ? args[5] : "2024-05-01T11:00:00Z";

            // Token
            var (credentials, token, status) = await IoT.GetTokenAsync(args[1], args[2], args[3]);
            Console.WriteLine($"Token: {status}");
            if (credentials == null)
            {
                return 1;
            }

            // Things and their variables
            var (things, thingsMessage) = await IoT.GetThingsAsync(credentials);
            Console.WriteLine(thingsMessage);
            if (things == null || things.Count == 0)
            {
                return 1;
            }
            foreach (var thing in things)
            {
                var (variables, variablesMessage) = await IoT.GetVariablesAsync(credentials, thing.id);
                Console.WriteLine($"- {thing.name} ({thing.id}): {variablesMessage}");
                // A failed listing gives null variables, which prints no variable lines under that
                // thing.
                foreach (var variable in variables ?? new System.Collections.Generic.List<IoT.Property>())
                {
                    Console.WriteLine($"    {variable.name} [{variable.type}] ({variable.id})");
                }
            }

            // Data of the first thing's first variable
            var (firstVariables, _) = await IoT.GetVariablesAsync(credentials, things[0].id);
            // The first thing's variables are fetched again rather than kept from the loop above.
            if (firstVariables != null && firstVariables.Count > 0)
            {
                var (values, timeStamps, sinceStart, dataMessage) = await IoT.GetVariableDataAsync(credentials, things[0].id, firstVariables[0].id, from, to);
                Console.WriteLine($"{firstVariables[0].name} from {from} to {to}: {dataMessage}");
                for (int i = 0; values != null && i < values.Count; i++)
                {
                    // timeStamps and sinceStart are read at the same index as values.
                    Console.WriteLine($"    {timeStamps[i]}  +{sinceStart[i]}s  {values[i]}");
                }
            }

            // New variable
            var (property, createMessage) = await IoT.CreateVariable(credentials, things[0].id, "example_variable");
            // Each run asks for a new variable under the same name.
            Console.WriteLine(createMessage);
            if (property != null)
            {
                Console.WriteLine($"    {property.name} [{property.type}, {property.permission}] ({property.id})");
            }
            return 0;
        }
    }
}
