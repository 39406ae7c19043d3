// Stand-in for the ACE parameter store: an INI-style text file ("[Topic]" lines, then
// "Key=Value" lines) whose path is in the environment variable ACE_SPC_FILE.
using System;
using System.Collections.Generic;
using System.IO;

namespace IxdalinST_ACE
{
    public class DataExchangeSpc : IDisposable
    {
        public const string FileVariable = "ACE_SPC_FILE";

        private Dictionary<string, string> _parameters;

        /// <summary>Reads the parameter file; throws when it can't be read.</summary>
        public void Connect()
        {
            var path = Environment.GetEnvironmentVariable(FileVariable);
            if (string.IsNullOrEmpty(path))
            {
                throw new InvalidOperationException("The parameter store is not set: " + FileVariable + " names no file.");
            }

            var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var topic = string.Empty;
            foreach (var rawLine in File.ReadAllLines(path))
            {
                var line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    topic = line.Substring(1, line.Length - 2).Trim();
                }
                else if (line.Contains("=") && !line.StartsWith(";") && !line.StartsWith("#"))
                {
                    var separator = line.IndexOf('=');
                    parameters[topic + "/" + line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }

            _parameters = parameters;
        }

        /// <summary>The value of the key in the topic; throws when it is missing.</summary>
        public string GetStringPar(string topic, string key)
        {
            if (_parameters == null)
            {
                throw new InvalidOperationException("The parameter store is not connected.");
            }

            if (!_parameters.TryGetValue(topic + "/" + key, out var value))
            {
                throw new KeyNotFoundException($"Parameter {topic}/{key} is not set.");
            }

            return value;
        }

        public void Dispose()
        {
            _parameters = null;
        }
    }
}
