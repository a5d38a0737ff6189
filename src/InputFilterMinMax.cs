using Android.Text;

namespace AndroidPrimeDeploy
{
    // refuses input that would leave the number in the box outside min..max
    public class InputFilterMinMax : Java.Lang.Object, IInputFilter
    {
        private readonly int m_min;
        private readonly int m_max;

        public InputFilterMinMax(int min, int max)
        {
            m_min = min;
            m_max = max;
        }

        /// <summary>
        /// Returning null keeps the edit and returning an empty string discards it. With 1..60 and
        /// "5" in the box, typing 9 gives 59 and is kept, but a further 0 gives 590 and is refused.
        /// </summary>
        public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            string current = dest.ToString();
            string result = current.Substring(0, dstart) + source.ToString().Substring(start, end - start) + current.Substring(dend);

            // an emptied box is allowed, so that a new number can be typed
            if (result == "" || (int.TryParse(result, out int value) && value >= m_min && value <= m_max))
            {
                return null;
            }
            return new Java.Lang.String("");
        }
    }
}
