/*
 * Data shapes for notes. Notes is a display form with text fields only, and NoteModel is a full
 * record tying a note to a parent, a DMA, a creator and a user. APINoteID carries a note id
 * together with logger, user and DMA ids.
 */
using System;

namespace AndroidPrimeDeploy.DataModels
{
    public class Notes
    {
        public string CreatedBy { get; set; }
        public string Content { get; set; }
        public string Timestamp { get; set; }
    }

    public class NoteModel
    {
        public int Id { get; set; }
        public int ParentId { get; set; }
        public Byte NoteType { get; set; }
        public DateTime Timestamp { get; set; }
        public string Content { get; set; }
        public Guid Creator { get; set; }
        public string TechnicianName { get; set; }
        public string FormattedDate { get; set; }
        public Guid UserID { get; set; }
        public int DMAId { get; set; }
    }

    public class APINoteID
    {
        public int NoteID { get; set; }
        public long LoggerID { get; set; }
        public Guid UserID { get; set; }
        public int DMAID { get; set; }
    }
}
