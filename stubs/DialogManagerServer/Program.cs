// Stand-in for the Dialog Manager server, serving the ACE database: answers the Dialog Manager
// client (stubs/DialogManager.Client) over HTTP with JSON. Usage: DialogManagerServer <url> <connectionString>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Ixdalin.DialogManager.Client.Models;
using Newtonsoft.Json;
using Npgsql;
using NpgsqlTypes;

namespace Ixdalin.DialogManager.Server
{
    internal static class Program
    {
        private const int MaxPageSize = 200;
        private const int DefaultPort = 443;
        private const int ConnectTimeoutMilliseconds = 5000;

        private const string SelectEvents =
            "SELECT logno, eventtype, creationtime, logtime, clientid, application, message, lastname, persno, cardno, device, entrance " +
            "FROM accessevents";

        private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);

        private static string _connectionString;

        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: DialogManagerServer <url> <connectionString>");
                return 2;
            }

            var prefix = args[0].TrimEnd('/') + "/";
            var basePath = new Uri(prefix).AbsolutePath;
            _connectionString = args[1];

            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Dialog Manager server listening on " + prefix);

            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        Serve(context, basePath);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("Answering " + context.Request.Url + " failed: " + e.Message);
                    }
                });
            }
        }

        private static void Serve(HttpListenerContext context, string basePath)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var path = request.Url.AbsolutePath;
                path = path.StartsWith(basePath, StringComparison.Ordinal) ? path.Substring(basePath.Length) : path;
                switch (request.HttpMethod + " " + path.TrimEnd('/'))
                {
                    case "GET api/event-categories":
                        WriteJson(response, GetEventCategories());
                        break;
                    case "GET api/event-types":
                        WriteJson(response, GetEventTypes());
                        break;
                    case "POST api/events/query":
                        WriteJson(response, QueryEvents(ReadJson<EventFilterRequest>(request)));
                        break;
                    case "GET api/rps-api-endpoint":
                        WriteJson(response, GetRpsApiEndpoint());
                        break;
                    case "POST api/rps-api-endpoint":
                        SaveRpsApiEndpoint(ReadJson<RpsApiEndpoint>(request));
                        response.StatusCode = 204;
                        break;
                    case "POST api/rps-api-endpoint/validate":
                        WriteJson(response, ValidateRpsApiEndpoint(ReadJson<RpsApiEndpoint>(request)));
                        break;
                    default:
                        WriteText(response, 404, "Not found: " + request.HttpMethod + " " + request.Url.AbsolutePath);
                        break;
                }
            }
            catch (Exception e)
            {
                WriteText(response, 500, e.Message);
            }
            finally
            {
                response.Close();
            }
        }

        private static IList<EventCategory> GetEventCategories()
        {
            var categories = new List<EventCategory>();
            using (var connection = new NpgsqlConnection(_connectionString))
            using (var command = new NpgsqlCommand("SELECT id, name FROM eventcategories ORDER BY name", connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        categories.Add(new EventCategory { Id = reader.GetString(0), Name = reader.GetString(1) });
                    }
                }
            }

            return categories;
        }

        private static IList<EventType> GetEventTypes()
        {
            var types = new List<EventType>();
            using (var connection = new NpgsqlConnection(_connectionString))
            using (var command = new NpgsqlCommand("SELECT id, name, categories FROM eventtypes ORDER BY name", connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        types.Add(new EventType
                        {
                            Id = reader.GetString(0),
                            Name = reader.GetString(1),
                            Categories = reader.GetFieldValue<string[]>(2).ToList()
                        });
                    }
                }
            }

            return types;
        }

        /// <summary>
        /// One page of the matching events, newest first. The two times are not nullable, so a time
        /// left at its default (DateTime.MinValue) does not filter.
        /// </summary>
        private static EventQueryResponse QueryEvents(EventFilterRequest filter)
        {
            var pageSize = MaxPageSize;
            if (filter.Limit.HasValue)
            {
                pageSize = Math.Min(pageSize, filter.Limit.Value);
            }

            var from = ToUtc(filter.FromDateTime);
            var until = ToUtc(filter.UntilDateTime);
            var conditions = new List<string>();
            var page = new EventQueryResponse();
            using (var connection = new NpgsqlConnection(_connectionString))
            using (var command = new NpgsqlCommand { Connection = connection })
            {
                if (filter.DivisionId != null)
                {
                    conditions.Add("division = @division");
                    command.Parameters.AddWithValue("division", filter.DivisionId);
                }

                if (filter.EventTypeIds != null)
                {
                    conditions.Add("eventtype = ANY(@eventTypeIds)");
                    command.Parameters.AddWithValue("eventTypeIds", NpgsqlDbType.Array | NpgsqlDbType.Text, filter.EventTypeIds.ToArray());
                }

                if (filter.FromDateTime != default(DateTime))
                {
                    conditions.Add("creationtime >= @from");
                    command.Parameters.AddWithValue("from", NpgsqlDbType.TimestampTz, from);
                }

                if (filter.UntilDateTime != default(DateTime))
                {
                    conditions.Add("creationtime <= @until");
                    command.Parameters.AddWithValue("until", NpgsqlDbType.TimestampTz, until);
                }

                AddLike(command, conditions, "firstname", filter.FirstName);
                AddLike(command, conditions, "lastname", filter.LastName);
                AddLike(command, conditions, "persno", filter.PersonNumber);
                AddLike(command, conditions, "cardno", filter.CardNumber);
                AddLike(command, conditions, "username", filter.UserName);
                AddLike(command, conditions, "device", filter.DeviceName);
                AddLike(command, conditions, "area", filter.AreaName);

                if (filter.TimeSlotMode == true)
                {
                    const string timeOfDay = "(creationtime AT TIME ZONE 'UTC')::time";
                    conditions.Add(from.TimeOfDay <= until.TimeOfDay
                        ? timeOfDay + " BETWEEN @fromTime AND @untilTime"
                        : "(" + timeOfDay + " >= @fromTime OR " + timeOfDay + " <= @untilTime)");
                    command.Parameters.AddWithValue("fromTime", NpgsqlDbType.Time, from.TimeOfDay);
                    command.Parameters.AddWithValue("untilTime", NpgsqlDbType.Time, until.TimeOfDay);
                }

                if (filter.Cursor != null)
                {
                    conditions.Add("logno < @cursor");
                    command.Parameters.AddWithValue("cursor", long.Parse(filter.Cursor, NumberStyles.Integer, CultureInfo.InvariantCulture));
                }

                command.CommandText = SelectEvents + (conditions.Count == 0 ? "" : " WHERE " + string.Join(" AND ", conditions)) +
                    " ORDER BY logno DESC LIMIT @limit";
                command.Parameters.AddWithValue("limit", pageSize + 1);

                connection.Open();
                long lastLogNo = 0;
                var more = false;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (page.Events.Count == pageSize)
                        {
                            more = true;
                            break;
                        }

                        lastLogNo = reader.GetInt64(0);
                        page.Events.Add(new EventModel
                        {
                            EventTypeId = GetString(reader, 1),
                            CreationTime = reader.GetFieldValue<DateTimeOffset>(2).UtcDateTime,
                            LogTime = reader.GetFieldValue<DateTimeOffset>(3).UtcDateTime,
                            ClientId = GetString(reader, 4),
                            Application = GetString(reader, 5),
                            Message = GetString(reader, 6),
                            LastName = GetString(reader, 7),
                            PersNo = GetString(reader, 8),
                            CardNo = GetString(reader, 9),
                            DeviceName = GetString(reader, 10),
                            EntranceName = GetString(reader, 11)
                        });
                    }
                }

                page.Cursor = more ? lastLogNo.ToString(CultureInfo.InvariantCulture) : null;
            }

            return page;
        }

        private static RpsApiEndpoint GetRpsApiEndpoint()
        {
            using (var connection = new NpgsqlConnection(_connectionString))
            using (var command = new NpgsqlCommand("SELECT address, username, password FROM rpsapiendpoint WHERE id = 1", connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        return new RpsApiEndpoint { Address = "", UserName = "", Password = "" };
                    }

                    return new RpsApiEndpoint { Address = reader.GetString(0), UserName = reader.GetString(1), Password = reader.GetString(2) };
                }
            }
        }

        private static void SaveRpsApiEndpoint(RpsApiEndpoint endpoint)
        {
            const string upsert =
                "INSERT INTO rpsapiendpoint (id, address, username, password) VALUES (1, @address, @userName, @password) " +
                "ON CONFLICT (id) DO UPDATE SET address = EXCLUDED.address, username = EXCLUDED.username, password = EXCLUDED.password";
            using (var connection = new NpgsqlConnection(_connectionString))
            using (var command = new NpgsqlCommand(upsert, connection))
            {
                command.Parameters.AddWithValue("address", endpoint.Address ?? "");
                command.Parameters.AddWithValue("userName", endpoint.UserName ?? "");
                command.Parameters.AddWithValue("password", endpoint.Password ?? "");
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>200 when a TCP connection to the address ("host" or "host:port") opens in time, 404 with the reason when not.</summary>
        private static ValidationResult ValidateRpsApiEndpoint(RpsApiEndpoint endpoint)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(endpoint.Address))
                {
                    return new ValidationResult { ErrorCode = 404, ErrorMessage = "No address is given." };
                }

                var address = new Uri("tcp://" + endpoint.Address.Trim());
                var port = address.Port < 0 ? DefaultPort : address.Port;
                using (var client = new TcpClient())
                {
                    if (!client.ConnectAsync(address.DnsSafeHost, port).Wait(ConnectTimeoutMilliseconds))
                    {
                        return new ValidationResult
                        {
                            ErrorCode = 404,
                            ErrorMessage = "No connection to " + address.Authority + " within " + ConnectTimeoutMilliseconds / 1000 + " seconds."
                        };
                    }
                }

                return new ValidationResult { ErrorCode = 200 };
            }
            catch (Exception e)
            {
                return new ValidationResult { ErrorCode = 404, ErrorMessage = e.GetBaseException().Message };
            }
        }

        private static void AddLike(NpgsqlCommand command, List<string> conditions, string column, string value)
        {
            if (value != null)
            {
                conditions.Add(column + " ILIKE @" + column);
                command.Parameters.AddWithValue(column, value);
            }
        }

        private static DateTime ToUtc(DateTime value)
        {
            return value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);
        }

        private static string GetString(NpgsqlDataReader reader, int ordinal)
        {
            return reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
        }

        private static T ReadJson<T>(HttpListenerRequest request)
        {
            using (var body = new StreamReader(request.InputStream, Utf8))
            {
                var value = JsonConvert.DeserializeObject<T>(body.ReadToEnd());
                if (value == null)
                {
                    throw new ArgumentException("The request has no body.");
                }

                return value;
            }
        }

        private static void WriteJson(HttpListenerResponse response, object value)
        {
            Write(response, 200, "application/json; charset=utf-8", JsonConvert.SerializeObject(value));
        }

        private static void WriteText(HttpListenerResponse response, int statusCode, string text)
        {
            Write(response, statusCode, "text/plain; charset=utf-8", text);
        }

        private static void Write(HttpListenerResponse response, int statusCode, string contentType, string text)
        {
            var bytes = Utf8.GetBytes(text);
            response.StatusCode = statusCode;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
