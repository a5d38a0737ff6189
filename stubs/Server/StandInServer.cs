// Stand-in Prime Deploy server: the web API that APIService calls, with every answer computed from the state by the rule its caller implies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace PrimeDeployServer
{
    public sealed class StandInServer : IDisposable
    {
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { PropertyNamingPolicy = null };
        private readonly WebApplication m_app;

        public ServerState State { get; }

        public string Url => m_app.Urls.First();

        private StandInServer(WebApplication app, ServerState state)
        {
            m_app = app;
            State = state;
        }

        public static StandInServer Start(string url, string seedPath)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            WebApplication app = builder.Build();
            app.Urls.Add(url);
            var server = new StandInServer(app, ServerState.Load(seedPath));
            server.Map();
            app.StartAsync().GetAwaiter().GetResult();
            return server;
        }

        public void WaitForShutdown() => m_app.WaitForShutdown();

        public void Dispose() => m_app.StopAsync().GetAwaiter().GetResult();


        private void Map()
        {
            Post("/primedeploy/login", b => Login(b.Str("data")));
            Post("/primedeploy/passwordresetandlogin", b => ResetPassword(b.Str("data")));
            Post("/forgotpassword/technician", b => ForgotPassword(b.Str("username"), b.Str("email")));

            Post("/primedeploy/getloggernotes", b => LoggerOf(b.Long("LoggerID"), b.Guid("UserID")) is Logger l
                ? State.Notes.Where(n => n.ParentId == l.Id).Select(NoteModel).ToList() : null);
            Post("/primedeploy/deleteloggernotes", b => LoggerOf(b.Long("LoggerID"), b.Guid("UserID")) != null
                && State.Notes.RemoveAll(n => n.Id == b.Int("NoteID") && n.ParentId == b.Long("LoggerID")) > 0);
            Post("/primedeploy/addnotes", AddNote);

            Post("/primedeploy/getlogger", GetLogger);
            Post("/primedeploy/findlogger", FindLogger);
            Get("/primedeploy/assigneddma", q => Assigned(q["id"], false));
            Post("/primedeploy/getdma", b => AssignedDma(b.Int("Id"), b.Guid("Technician")) is Dma d ? new
            {
                d.Name, d.Id, LoggerCount = InDma(d).Count(),
                Loggers = InDma(d).Select(l => DeployLogger(l, b.Str("Today"))).ToList()
            } : null);
            Post("/primedeploy/getloggernames", b => AssignedDma(b.Int("Id"), b.Guid("Technician")) is Dma d ? InDma(d).Select(Display).ToList() : null);
            Get("/primedeploy/getloggers", q => State.Loggers.Where(l => l.UserID == Account(q["id"]) && l.DMA == 0).Select(Display).ToList());
            Post("/primedeploy/deletedma", DeleteDma);
            Post("/primedeploy/createdma", CreateDma);
            Post("/primedeploy/changedmaname", b => Change(b.Int("Id"), b.Guid("Technician"), d => d.Name = b.Str("Name"), !string.IsNullOrWhiteSpace(b.Str("Name"))));
            Post("/primedeploy/setdmastatus", b => Change(b.Int("Id"), b.Guid("Technician"), d => d.Status = b.Int("Status"), true));
            Post("/primedeploy/email", Email);
            Post("/primedeploy/decommissionlogger", b => LoggerOf(b.Long("LoggerID"), b.Guid("UserID")) is Logger l && (l.Decommissioned = true));
            Post("/primedeploy/createdeployment", CreateDeployment);
            Post("/primedeploy/addtodma", AddToDma);
            Post("/primedeploy/addunassignedtodma", AddUnassignedToDma);
            Post("/primedeploy/removeloggerfromdma", b => LoggerOf(b.Long("LoggerID"), b.Guid("UserID")) is Logger l && l.DMA == b.Int("DMAID") && l.DMA != 0 && (l.DMA = 0) == 0);
            Post("/primedeploy/updateposition", UpdatePosition);
            Post("/primedeploy/uploadimage", b => LoggerOf(b.Long("Id"), b.Guid("UserID")) is Logger l && b.Bytes("File") is byte[] file && file.Length > 0 && (l.Image = file) != null);
            m_app.MapGet("/primedeploy/image/{id}", (long id) =>
            {
                lock (State)
                {
                    byte[] image = State.Loggers.FirstOrDefault(l => l.Id == id)?.Image;
                    return image == null ? Results.NotFound() : Results.Bytes(image, image[0] == 0xFF ? "image/jpeg" : "image/png");
                }
            });

            Get("/signaltestdeploy/assigneddma", q => Assigned(q["id"], true));
            Post("/signaltestdeploy/getall", b => AssignedDma(b.Int("groupid"), b.Guid("TechnicianID")) is Dma d && d.SurveyGroup
                ? new { SignalTests = State.TestPoints.Where(p => p.GroupID == d.Id).Select(SignalTestModel).ToList(), Success = true } : null);
            Post("/signaltestdeploy/getassetdetails", b => Point(b) is TestPoint p ? AssetModel(p) : null);
            Post("/signaltestdeploy/runtest", RunTest);
            Get("/signaltestdeploy/isvalidserial", q => Guid.TryParse(q["userid"], out Guid user) && State.Loggers.Any(l => l.UserID == user && Same(l.Name, q["serial"])));
            Post("/signaltestdeploy/unavailable", b => Point(b) is TestPoint p && p.IconColor == 0 && !p.Unavailable && (p.Unavailable = true));
            Post("/signaltestdeploy/settestpoint", SetTestPoint);
            Post("/signaltestdeploy/deletesignaltest", b => Point(b) is TestPoint p && State.TestPoints.Remove(p));
            Post("/signaltestdeploy/updatenotes", b => Point(b) is TestPoint p && (b.Str("Notes") ?? "").Length <= 255 && (p.Notes = b.Str("Notes")) != null);
        }

        // ---------------------------------------------------------------- plumbing

        private void Get(string path, Func<IQueryCollection, object> answer)
        {
            m_app.MapGet(path, (HttpContext http) => Answer(http, () => answer(http.Request.Query)));
        }

        private void Post(string path, Func<Body, object> answer)
        {
            m_app.MapPost(path, async (HttpContext http) =>
            {
                string text = await new StreamReader(http.Request.Body).ReadToEndAsync();
                var body = new Body(text.Length == 0 ? default : JsonDocument.Parse(text).RootElement, http);
                return Answer(http, () => answer(body));
            });
        }

        private IResult Answer(HttpContext http, Func<object> answer)
        {
            object result;
            lock (State)
            {
                m_request = http.Request;
                result = answer();
            }
            return Results.Text(JsonSerializer.Serialize(result, Json), "application/json");
        }

        private HttpRequest m_request;

        internal sealed class Body
        {
            private readonly JsonElement m_json;
            private readonly HttpContext m_http;

            internal Body(JsonElement json, HttpContext http)
            {
                m_json = json;
                m_http = http;
            }

            private JsonElement? Value(string name)
            {
                if (m_json.ValueKind == JsonValueKind.Object && m_json.TryGetProperty(name, out JsonElement value) && value.ValueKind != JsonValueKind.Null)
                {
                    return value;
                }
                return null;
            }

            internal string Query(string name) => m_http.Request.Query[name];
            internal string Str(string name) => Value(name)?.ToString();
            internal int Int(string name) => Value(name)?.GetInt32() ?? 0;
            internal long Long(string name) => Value(name)?.GetInt64() ?? 0;
            internal double Double(string name) => Value(name)?.GetDouble() ?? 0;
            internal bool Bool(string name) => Value(name)?.GetBoolean() ?? false;
            internal Guid Guid(string name) => Value(name) is JsonElement v && System.Guid.TryParse(v.GetString(), out Guid g) ? g : System.Guid.Empty;
            internal byte[] Bytes(string name) => Value(name)?.GetBytesFromBase64();
            internal List<long> Longs(string name) => Value(name)?.EnumerateArray().Select(e => e.GetInt64()).ToList() ?? new List<long>();
        }

        private static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        private static string[] Decode(string data, int parts)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(data ?? "")).Split('|', parts);
            }
            catch (FormatException)
            {
                return new string[0];
            }
        }

        private Technician Technician(Guid id) => State.Technicians.FirstOrDefault(t => t.TechnicianID == id);

        // a technician's id stands for the account the technician works for
        private Guid Account(string id)
        {
            Guid.TryParse(id, out Guid guid);
            return Technician(guid)?.UserID ?? guid;
        }

        private Logger LoggerOf(long id, Guid user) => State.Loggers.FirstOrDefault(l => l.Id == id && l.UserID == user);

        private Dma AssignedDma(int id, Guid technician) => State.DMAs.FirstOrDefault(d => d.Id == id && d.TechnicianID == technician && technician != Guid.Empty);

        private IEnumerable<Logger> InDma(Dma dma) => State.Loggers.Where(l => l.DMA == dma.Id);

        private TestPoint Point(Body b) => AssignedDma(b.Int("GroupID"), b.Guid("TechnicianID")) == null ? null
            : State.TestPoints.FirstOrDefault(p => p.Id == b.Int("AssetID") && p.GroupID == b.Int("GroupID"));

        private static object Display(Logger l) => new { l.Name, l.Id };

        private object DeployLogger(Logger l, string today)
        {
            DateTime day = DateTime.TryParseExact(today ?? "", "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime t) ? t.Date : DateTime.Today;
            return new
            {
                l.Name, l.Id, l.DeploymentId, l.Latitude, l.Longitude, l.Address,
                Date = ServerState.Format(l.LastData), l.Temperature, l.Signal, l.Battery, l.Decommissioned, l.DeploymentDate, l.Frequencies,
                DataSentToday = l.LastData.Date == day,
                ImageURL = l.Image == null ? null : $"{m_request.Scheme}://{m_request.Host}/primedeploy/image/{l.Id}"
            };
        }

        private static object NoteModel(Note n) => new
        {
            n.Id, n.ParentId, NoteType = 0, n.Timestamp, n.Content, n.Creator, n.TechnicianName,
            FormattedDate = n.Timestamp.ToString("dd MMM yy HH:mm", CultureInfo.InvariantCulture), n.UserID, n.DMAId
        };

        private static object SignalTestModel(TestPoint p) => new
        {
            p.Id, p.Latitude, p.Longitude, p.Unavailable, p.IconColor, p.IsSignalTestNotSurvey, p.OriginalTestID, p.GroupID, p.Address,
            TechnicianID = Guid.Empty, UserID = Guid.Empty
        };

        private static object AssetModel(TestPoint p) => new
        {
            p.Latitude, p.Longitude, p.IsSignalTestNotSurvey, p.Address, p.TestDate,
            HasBeenTested = p.IconColor >= 1 && p.IconColor <= 3, p.SignalPercentage, p.TechnicianName, p.Notes, p.SurveyResults
        };

        // ---------------------------------------------------------------- logins

        private object Login(string data)
        {
            string[] parts = Decode(data, 2);
            Technician t = State.Technicians.FirstOrDefault(x => parts.Length == 2 && Same(x.Name, parts[0]) && x.Password == parts[1]);
            return new { TechnicianID = t?.TechnicianID ?? Guid.Empty, UserID = t?.UserID ?? Guid.Empty, ResetPassword = t?.ResetPassword ?? false };
        }

        private object ResetPassword(string data)
        {
            string[] parts = Decode(data, 3);
            Technician t = State.Technicians.FirstOrDefault(x => parts.Length == 3 && Same(x.Name, parts[0]) && x.Password == parts[1] && parts[2].Length > 0);
            if (t == null)
            {
                return new[] { Guid.Empty, Guid.Empty };
            }
            t.Password = parts[2];
            t.ResetPassword = false;
            return new[] { t.TechnicianID, t.UserID };
        }

        private object ForgotPassword(string name, string email)
        {
            Technician t = State.Technicians.FirstOrDefault(x => Same(x.Name, name) && Same(x.Email, email));
            if (t == null)
            {
                return false;
            }
            t.Password = Guid.NewGuid().ToString("N").Substring(0, 8);
            t.ResetPassword = true;
            Console.WriteLine($"E-mail to {t.Email}: Prime Deploy temporary password for {t.Name}: {t.Password} (reset it when you next log in)");
            return true;
        }

        // ---------------------------------------------------------------- DMAs and loggers

        private object Assigned(string technicianId, bool surveyGroups)
        {
            Guid.TryParse(technicianId, out Guid technician);
            return State.DMAs.Where(d => d.TechnicianID == technician && d.SurveyGroup == surveyGroups).Select(d => new { d.Id, d.Status, d.Name }).ToList();
        }

        private object DeleteDma(Body b)
        {
            Dma d = AssignedDma(b.Int("Id"), b.Guid("Technician"));
            if (d == null || d.SurveyGroup)
            {
                return false;
            }
            InDma(d).ToList().ForEach(l => l.DMA = 0);
            return State.DMAs.Remove(d);
        }

        private object CreateDma(Body b)
        {
            Technician t = Technician(b.Guid("Technician"));
            if (t == null || string.IsNullOrWhiteSpace(b.Str("Name")))
            {
                return 0;
            }
            var d = new Dma { Id = (int)State.NextId(State.DMAs.Select(x => (long)x.Id)), Name = b.Str("Name").Trim(), Status = 1, TechnicianID = t.TechnicianID, UserID = t.UserID };
            State.DMAs.Add(d);
            return d.Id;
        }

        private object Change(int id, Guid technician, Action<Dma> change, bool valid)
        {
            Dma d = AssignedDma(id, technician);
            if (d == null || !valid)
            {
                return false;
            }
            change(d);
            return true;
        }

        private object Email(Body b)
        {
            Dma d = State.DMAs.FirstOrDefault(x => x.Id.ToString() == b.Query("id"));
            string address = b.Query("email");
            if (d == null || string.IsNullOrWhiteSpace(address) || !address.Contains('@'))
            {
                return false;
            }
            Console.WriteLine($"E-mail to {address}: DMA {d.Name} has {InDma(d).Count()} loggers:");
            foreach (Logger l in InDma(d))
            {
                Console.WriteLine($"  {l.Name} at [{l.Latitude}, {l.Longitude}]" + (l.Decommissioned ? " (archived)" : ""));
            }
            return true;
        }

        private object GetLogger(Body b)
        {
            Logger l = LoggerOf(b.Long("LoggerID"), b.Guid("UserID"));
            if (l == null || (b.Guid("TechnicianID") != Guid.Empty && b.Int("DMAID") != 0 && AssignedDma(b.Int("DMAID"), b.Guid("TechnicianID")) == null))
            {
                return null;
            }
            return DeployLogger(l, b.Str("Today"));
        }

        private object FindLogger(Body b)
        {
            Logger l = State.Loggers.FirstOrDefault(x => x.UserID == b.Guid("UserID") && Same(x.Name, b.Str("Serial")));
            if (l == null)
            {
                return null;
            }
            return new { DMAId = l.DMA, Assigned = l.DMA != 0, Serial = l.Name, LoggerID = l.Id, DMAName = State.DMAs.FirstOrDefault(d => d.Id == l.DMA)?.Name };
        }

        private object CreateDeployment(Body b)
        {
            Logger l = LoggerOf(b.Long("LoggerID"), b.Guid("UserID"));
            if (l == null)
            {
                return 0;
            }
            var deployment = new Deployment
            {
                Id = State.NextId(State.Deployments.Select(x => x.Id).Concat(State.Loggers.Select(x => x.DeploymentId))),
                LoggerID = l.Id, Latitude = b.Double("Latitude"), Longitude = b.Double("Longitude"), Date = b.Str("CurrentDateTime")
            };
            State.Deployments.Add(deployment);
            l.DeploymentId = deployment.Id;
            l.DeploymentDate = deployment.Date;
            l.Latitude = deployment.Latitude;
            l.Longitude = deployment.Longitude;
            return deployment.Id;
        }

        private object AddToDma(Body b)
        {
            List<Logger> loggers = b.Longs("Loggers").Select(id => LoggerOf(id, b.Guid("UserID"))).ToList();
            if (AssignedDma(b.Int("DMAID"), b.Guid("TechnicianID")) == null || loggers.Count == 0 || loggers.Any(l => l == null || l.DMA != 0))
            {
                return false;
            }
            loggers.ForEach(l => l.DMA = b.Int("DMAID"));
            return true;
        }

        private object AddUnassignedToDma(Body b)
        {
            Logger l = State.Loggers.FirstOrDefault(x => x.UserID == b.Guid("UserID") && Same(x.Name, b.Str("Serial")));
            if (AssignedDma(b.Int("DMAID"), b.Guid("TechnicianID")) == null || l == null || l.DMA != 0)
            {
                return null;
            }
            l.DMA = b.Int("DMAID");
            return Display(l);
        }

        private object UpdatePosition(Body b)
        {
            Logger l = LoggerOf(b.Long("LoggerID"), b.Guid("UserID"));
            if (l == null)
            {
                return false;
            }
            l.Latitude = b.Double("Latitude");
            l.Longitude = b.Double("Longitude");
            Deployment deployment = State.Deployments.FirstOrDefault(d => d.Id == b.Long("DeploymentId") && d.LoggerID == l.Id);
            if (deployment != null)
            {
                deployment.Latitude = l.Latitude;
                deployment.Longitude = l.Longitude;
            }
            return true;
        }

        private object AddNote(Body b)
        {
            string content = b.Str("Content") ?? "";
            Logger l = LoggerOf(b.Long("ParentId"), b.Guid("UserID"));
            if (l == null || content.Trim().Length == 0 || content.Length > 255)
            {
                return 0;
            }
            var note = new Note
            {
                Id = (int)State.NextId(State.Notes.Select(n => (long)n.Id)), ParentId = l.Id, Content = content, Creator = b.Guid("Creator"),
                TechnicianName = b.Str("TechnicianName"), Timestamp = DateTime.Now, UserID = l.UserID, DMAId = b.Int("DMAId")
            };
            State.Notes.Add(note);
            return note.Id;
        }

        // ---------------------------------------------------------------- signal tests

        private object RunTest(Body b)
        {
            TestPoint p = State.TestPoints.FirstOrDefault(x => x.Id == b.Int("AssetID"));
            Technician t = Technician(b.Guid("TechnicianID"));
            if (p == null || t == null || AssignedDma(p.GroupID, t.TechnicianID) == null || p.Unavailable
                || !State.Loggers.Any(l => l.UserID == b.Guid("UserID") && Same(l.Name, b.Str("Serial"))))
            {
                return false;
            }
            p.IconColor = 4;
            p.TechnicianName = t.Name;
            return true;
        }

        private object SetTestPoint(Body b)
        {
            TestPoint original = State.TestPoints.FirstOrDefault(p => p.Id == b.Int("OriginalTestID") && p.GroupID == b.Int("GroupID"));
            if (AssignedDma(b.Int("GroupID"), b.Guid("TechnicianID")) == null || original == null || !original.Unavailable)
            {
                return -1;
            }
            var point = new TestPoint
            {
                Id = (int)State.NextId(State.TestPoints.Select(p => (long)p.Id)), GroupID = original.GroupID, Latitude = b.Double("Latitude"), Longitude = b.Double("Longitude"),
                IsSignalTestNotSurvey = original.IsSignalTestNotSurvey, OriginalTestID = original.Id, Address = b.Str("Address")
            };
            State.TestPoints.Add(point);
            return point.Id;
        }
    }
}
