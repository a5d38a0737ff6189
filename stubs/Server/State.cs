// Stand-in Prime Deploy server: its state (technicians, DMAs and survey groups, loggers, deployments, test points, notes), loaded from seed.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace PrimeDeployServer
{
    public sealed class Technician
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public Guid TechnicianID { get; set; }
        public Guid UserID { get; set; }
        public bool ResetPassword { get; set; }
    }

    public sealed class Dma
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Status { get; set; }
        public Guid TechnicianID { get; set; }
        public Guid UserID { get; set; }
        public bool SurveyGroup { get; set; }
    }

    public sealed class Logger
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public Guid UserID { get; set; }
        public int DMA { get; set; }
        public long DeploymentId { get; set; }
        public string DeploymentDate { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Address { get; set; }
        public int DaysSinceData { get; set; }
        public string Temperature { get; set; }
        public int Signal { get; set; }
        public double Battery { get; set; }
        public bool Decommissioned { get; set; }
        public List<string> Frequencies { get; set; } = new List<string>();
        public byte[] Image { get; set; }

        // when the logger last sent data
        public DateTime LastData { get; set; }
    }

    public sealed class Deployment
    {
        public long Id { get; set; }
        public long LoggerID { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Date { get; set; }
    }

    public sealed class TestPoint
    {
        public int Id { get; set; }
        public int GroupID { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool Unavailable { get; set; }
        public int IconColor { get; set; }
        public bool IsSignalTestNotSurvey { get; set; }
        public int OriginalTestID { get; set; }
        public string Address { get; set; }
        public string TestDate { get; set; }
        public string TechnicianName { get; set; }
        public string SignalPercentage { get; set; }
        public string Notes { get; set; }
        public List<string> SurveyResults { get; set; } = new List<string>();
    }

    public sealed class Note
    {
        public int Id { get; set; }
        public long ParentId { get; set; }
        public string Content { get; set; }
        public Guid Creator { get; set; }
        public string TechnicianName { get; set; }
        public DateTime Timestamp { get; set; }
        public Guid UserID { get; set; }
        public int DMAId { get; set; }
    }

    public sealed class ServerState
    {
        public List<Technician> Technicians { get; set; } = new List<Technician>();
        public List<Dma> DMAs { get; set; } = new List<Dma>();
        public List<Logger> Loggers { get; set; } = new List<Logger>();
        public List<Deployment> Deployments { get; set; } = new List<Deployment>();
        public List<TestPoint> TestPoints { get; set; } = new List<TestPoint>();
        public List<Note> Notes { get; set; } = new List<Note>();

        public static ServerState Load(string seedPath)
        {
            var state = JsonSerializer.Deserialize<ServerState>(File.ReadAllText(seedPath));
            foreach (Logger logger in state.Loggers)
            {
                logger.LastData = DateTime.Today.AddDays(-logger.DaysSinceData).AddHours(6);
            }
            return state;
        }

        // a new id, past those in use
        public long NextId(IEnumerable<long> used)
        {
            long next = 1;
            foreach (long id in used)
            {
                next = Math.Max(next, id + 1);
            }
            return next;
        }

        public static string Format(DateTime date) => date.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
    }
}
