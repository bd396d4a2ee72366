/*
 * A fixed-capacity char buffer that appends characters, strings, numbers and hh:mm:ss times.
 * Anything that does not fit is silently dropped. Length counts the characters written, while
 * Buffer exposes the whole array, so readers should use only the first Length chars. Being a
 * struct, a copy shares the array but keeps its own position.
 */
using System;
using System.Linq;
namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine
{
    internal struct StringBuilder
    {
        private char[] buffer;
        private int position;
        public StringBuilder(int size)
        {
            buffer = new char[size];
            position = 0;
        }
        public int Length => position;
        public char[] Buffer => buffer;
        public void Clear() => position = 0;
        public void Append(char c) {
            if (position < buffer.Length)
                buffer[position++] = c;
        }

        public void Append(string str) {
            if (str == null) return;
            foreach (char c in str) {
                if (position < buffer.Length) {
                    buffer[position++] = c;
                }
                else {
                    break;
                }
            }
            
        }

        public void Append(int value)
        {
            Span<char> tempBuffer = stackalloc char[16];
            // Sixteen chars fit any int, whose longest text is 11 chars. If TryFormat fails,
            // nothing is appended.
            if (value.TryFormat(tempBuffer, out int charsWritten))
            {
                Append(tempBuffer.Slice(0, charsWritten));
            }
        }

        public void Append(float value,string format)
        {
            Span<char> tempBuffer = stackalloc char[32];
            // If the formatted text needs more than 32 chars, TryFormat fails and nothing is
            // appended.
            if(value.TryFormat(tempBuffer,out int charsWritten,format.AsSpan()))Append(tempBuffer.Slice(0, charsWritten));
        }

        public void Append(Span<char> span)
        {
            int toCopy = Math.Min(span.Length, buffer.Length - position);
            span.Slice(0, toCopy).CopyTo(buffer.AsSpan(position));
            position += toCopy;
        }

        /// <summary>
        /// Each field is written as two digits. For example, 3725.9 seconds gives 01:02:05, and
        /// hours of 100 or more print all their digits.
        /// </summary>
        public void AppendFormatTime(float seconds) {
            int time = (int)MathF.Floor(seconds);
            int hours = time / 3600;
            int minutes = (time % 3600) / 60;
            int secs = time % 60;
            Append((hours / 10).ToString());
            Append((hours % 10).ToString());
            Append(':');
            Append((minutes / 10).ToString());
            Append((minutes % 10).ToString());
            Append(':');
            Append((secs / 10).ToString());
            Append((secs % 10).ToString());
        }
    }
}
