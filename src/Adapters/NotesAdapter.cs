/*
 * Backs a RecyclerView of a logger's notes, binding each NoteModel's content, technician name and
 * formatted date into a NoteViewHolder. The list passed in is held and edited in place. AddNote
 * puts a note at index 0 and DeleteNote removes one by id, and each change is followed by the
 * matching item notification, so only that row is redrawn or animated. Each holder's delete button
 * asks the LoggerNotesActvity to delete the note at the holder's current position.
 */
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using AndroidPrimeDeploy.DataModels;
using AndroidPrimeDeploy.ScreenActivities;

namespace AndroidPrimeDeploy.Adapters
{
    // the notes of a logger, newest first
    public class NotesAdapter : RecyclerView.Adapter
    {
        readonly LoggerNotesActvity m_activity;
        readonly List<NoteModel> m_notes;

        public NotesAdapter(LoggerNotesActvity activity, List<NoteModel> notes)
        {
            m_activity = activity;
            m_notes = notes;
        }

        public override int ItemCount
        {
            get { return m_notes.Count; }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View row = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.noteitem, parent, false);
            NoteViewHolder holder = new NoteViewHolder(row);
            // The handler is wired once, when the holder is made, and not in OnBindViewHolder, so
            // rebinding does not stack handlers. The position is read at click time because the
            // holder moves between notes.
            holder.DeleteButton.Click += (sender, e) =>
            {
                // a row on its way out has no position
                if (holder.AdapterPosition != RecyclerView.NoPosition)
                {
                    // Only the note's Id is handed over; the row stays in the list until
                    // DeleteNote is called with that id.
                    m_activity.DeleteNote(m_notes[holder.AdapterPosition].Id);
                }
            };
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            NoteViewHolder noteHolder = (NoteViewHolder)holder;
            NoteModel note = m_notes[position];
            noteHolder.Content.Text = note.Content;
            noteHolder.Author.Text = note.TechnicianName;
            noteHolder.Date.Text = note.FormattedDate;
        }

        public void AddNote(NoteModel note)
        {
            // Inserting at 0 keeps the newest first: notes [B, A] become [C, B, A], and only row 0
            // is announced.
            m_notes.Insert(0, note);
            NotifyItemInserted(0);
        }

        public void DeleteNote(int NoteID)
        {
            // An unknown id finds -1 and changes nothing. With duplicate ids, only the first match
            // is removed.
            int index = m_notes.FindIndex(p => p.Id == NoteID);
            if (index != -1)
            {
                m_notes.RemoveAt(index);
                NotifyItemRemoved(index);
            }
        }
    }

    public class NoteViewHolder : RecyclerView.ViewHolder
    {
        public TextView Content { get; }
        public TextView Author { get; }
        public TextView Date { get; }
        public ImageButton DeleteButton { get; }

        public NoteViewHolder(View itemView) : base(itemView)
        {
            Content = itemView.FindViewById<TextView>(Resource.Id.noteContentText);
            Author = itemView.FindViewById<TextView>(Resource.Id.noteAuthorText);
            Date = itemView.FindViewById<TextView>(Resource.Id.noteDateText);
            DeleteButton = itemView.FindViewById<ImageButton>(Resource.Id.deleteNoteBtn);
        }
    }
}
