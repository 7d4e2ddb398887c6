// Stand-in for the Mozilla.NUniversalCharDet charset detector: hands the work on to
// Ude.NetStandard's Ude.CharsetDetector. Only the members the code calls.
using System;
using System.Text;

namespace Mozilla.NUniversalCharDet
{
    public interface ICharsetListener
    {
        void Report(string charset);
    }

    public class UniversalDetector
    {
        private readonly Ude.CharsetDetector detector = new Ude.CharsetDetector();
        private readonly ICharsetListener listener;

        public UniversalDetector(ICharsetListener listener)
        {
            this.listener = listener;
        }

        public bool IsDone()
        {
            return detector.IsDone();
        }

        public void HandleData(byte[] buf, int offset, int length)
        {
            detector.Feed(buf, offset, length);
        }

        public void DataEnd()
        {
            detector.DataEnd();
            string charset = GetDetectedCharset();
            if (charset != null && listener != null)
                listener.Report(charset);
        }

        // null when nothing was found or the name is one Encoding.GetEncoding cannot resolve here
        public string GetDetectedCharset()
        {
            string charset = detector.Charset;
            if (charset == null)
                return null;
            try
            {
                Encoding.GetEncoding(charset);
                return charset;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
