using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using Torritix.Obviria.FrameworkCore.Utility;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// The writing part of the service state monitor: the service side writes each field into the shared map,
    /// and where named maps are not shared between processes (Mono) the map is backed by a file in the service data folder
    /// </summary>
    public partial class ServiceStateMonitor
    {
        #region file backed map
        /// <summary>
        /// Mono shares no named memory map between processes, so there the map is backed by a file
        /// </summary>
        private static readonly bool _IsFileBacked = Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// The file backing the map: named after the map, in the service data folder
        /// </summary>
        private static string MapFilePathName =>
            Path.Combine(FilePathUtility.UpdateServiceFullPath, MAP_NAME.Substring(MAP_NAME.IndexOf('\\') + 1) + ".map");

        /// <summary>
        /// Service side: creates the map file (or opens the one left by an earlier instance)
        /// </summary>
        private static MemoryMappedFile CreateFileBackedMap()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(MapFilePathName));
            return MemoryMappedFile.CreateFromFile(MapFilePathName, FileMode.OpenOrCreate, null, MAP_SIZE, MemoryMappedFileAccess.ReadWrite);
        }

        /// <summary>
        /// Client side: opens the map file the service created, read only; throws while it does not exist yet
        /// </summary>
        private static MemoryMappedFile OpenFileBackedMap()
        {
            return MemoryMappedFile.CreateFromFile(MapFilePathName, FileMode.Open, null, 0, MemoryMappedFileAccess.Read);
        }
        #endregion

        #region write access
        /// <summary>
        /// Writes a value at the offset of its field; only the service side writes. Numbers are written little endian,
        /// a bool as one byte, and a string as a non-zero marker byte followed by its UTF-8 text and a line terminator
        /// (a null string as a zero marker, which readers take as no value)
        /// </summary>
        /// <typeparam name="T">string, int, long, float or bool</typeparam>
        /// <param name="value">the value to write</param>
        /// <param name="offset">the offset of the field in the map</param>
        private void Write<T>(T value, int offset)
        {
            if (!CanWrite() || !_MapExists)
            {
                return;
            }

            try
            {
                CreateSynchronizedView();
            }
            catch (Exception exc)
            {
                _Logger.Error(exc.Message, exc);
                return;
            }

            try
            {
                if (_View == null)
                {
                    return;
                }

                _View.Position = offset;

                switch (value)
                {
                    case string text:
                        WriteString(text);
                        break;
                    case int number:
                        _Bw.Write(number);
                        break;
                    case long number:
                        _Bw.Write(number);
                        break;
                    case float number:
                        _Bw.Write(number);
                        break;
                    case bool flag:
                        _Bw.Write(flag);
                        break;
                    case null:
                        _Bw.Write((byte)0);
                        break;
                    default:
                        throw new ArgumentException($"A {typeof(T).Name} value can not be written to the service state map", nameof(value));
                }

                _Bw.Flush();
            }
            catch (Exception exc)
            {
                _Logger.Error(exc.Message, exc);
            }
            finally
            {
                CloseSynchronizedView();
            }
        }

        /// <summary>
        /// Writes a string in the form ReadString expects, cut to fit in its field
        /// </summary>
        private void WriteString(string text)
        {
            // The marker and the terminator take one byte each
            char[] chars = text.ToCharArray();
            int length = Math.Min(chars.Length, MAX_STRING_BYTES - 2);

            while (Encoding.UTF8.GetByteCount(chars, 0, length) > MAX_STRING_BYTES - 2)
            {
                length--;
            }

            _Bw.Write((byte)1);
            _Bw.Flush();
            _Sw.Write(chars, 0, length);
            _Sw.Write('\n');
            _Sw.Flush();
        }
        #endregion
    }
}
