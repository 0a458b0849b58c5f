/*
 * Collects the DTMF tones received on a line as a string and lets a ToneFilter decide whether each
 * tone is accepted. TrySet passes the tone to the filter along with the caller's time setting. It
 * appends the tone and records it in Last only when the filter accepts it. Clear empties the
 * collected digits and Last, and resets the filter's own state only on a full clear.
 */
using System.Text;
using System.Runtime.CompilerServices;
using System.Linq;

namespace SIPWrap
{
    public class DtmfBuffer
    {
        private StringBuilder buffer;
        private ToneFilter filter;

        private char? last;
        public char? Last
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return last;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                last = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DtmfBuffer()
        {
            this.buffer = new StringBuilder(10);
            this.filter = new ToneFilter();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TrySet(char value, int timeoutFilters)
        {
            // The filter time is overwritten on every call, so the value from the latest TrySet is
            // the one in effect.
            this.filter.TimeFilter = timeoutFilters;
            if (!this.filter.TryInput(0, value.ToString()))
            {
                return false;
            }

            this.buffer.Append(value);
            this.Last = value;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear(bool fullClear = false)
        {
            if (fullClear)
            {
                this.filter.Clear();
            }

            this.buffer.Clear();
            this.Last = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return this.buffer.ToString();
        }
    }
}
