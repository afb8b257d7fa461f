// Replacement for the cabinet file reader CabinetFile.TCabinetFile/TFile: reads .cab and .wsp files
// (blocks stored or MSZIP-compressed), lists their entries and extracts one into OutputDirectory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace CabinetFile
{
    public class TFile
    {
        internal int Folder;
        internal long Offset;
        internal long Size;

        /// <summary>The entry's path inside the cabinet.</summary>
        public string FullName { get; internal set; }

        public string Name { get { return FullName.Split('\\', '/').Last(); } }
    }

    public class TCabinetFile : IEnumerable<TFile>
    {
        private readonly string path;

        public TCabinetFile(string path) { this.path = path; }

        /// <summary>When set, an entry is extracted into OutputDirectory without its inside path.</summary>
        public bool IgnoreInsidePath { get; set; }

        public string OutputDirectory { get; set; }

        public IEnumerator<TFile> GetEnumerator() { return ReadHeader(out _, out _).GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public void Extract(string fullName)
        {
            List<long> folders;
            int dataReserve;
            List<TFile> files = ReadHeader(out folders, out dataReserve);
            TFile file = files.First(f => f.FullName == fullName);
            byte[] data = ReadFolder(folders[file.Folder], dataReserve);
            string target = Path.Combine(OutputDirectory, IgnoreInsidePath ? file.Name : file.FullName.Replace('\\', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            using (var output = File.Create(target))
                output.Write(data, (int)file.Offset, (int)file.Size);
        }

        /// <summary>Reads CFHEADER, the CFFOLDER entries (kept as their file positions) and the CFFILE entries.</summary>
        private List<TFile> ReadHeader(out List<long> folders, out int dataReserve)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "MSCF")
                    throw new InvalidDataException(path + " is not a cabinet file.");
                reader.ReadBytes(12);
                uint filesOffset = reader.ReadUInt32();
                reader.ReadBytes(6);
                int folderCount = reader.ReadUInt16(), fileCount = reader.ReadUInt16(), flags = reader.ReadUInt16();
                reader.ReadBytes(4);
                int headerReserve = 0, folderReserve = 0;
                dataReserve = 0;
                if ((flags & 4) != 0)
                {
                    headerReserve = reader.ReadUInt16();
                    folderReserve = reader.ReadByte();
                    dataReserve = reader.ReadByte();
                    reader.ReadBytes(headerReserve);
                }
                for (int i = (flags & 1) != 0 ? 2 : 0; i > 0; i--)
                    ReadString(reader);
                for (int i = (flags & 2) != 0 ? 2 : 0; i > 0; i--)
                    ReadString(reader);
                folders = new List<long>();
                for (int i = 0; i < folderCount; i++)
                {
                    folders.Add(reader.BaseStream.Position);
                    reader.ReadBytes(8 + folderReserve);
                }
                reader.BaseStream.Position = filesOffset;
                var files = new List<TFile>();
                for (int i = 0; i < fileCount; i++)
                {
                    var file = new TFile { Size = reader.ReadUInt32(), Offset = reader.ReadUInt32(), Folder = reader.ReadUInt16() };
                    reader.ReadBytes(6);
                    file.FullName = ReadString(reader);
                    files.Add(file);
                }
                return files;
            }
        }

        /// <summary>Reads all CFDATA blocks of one folder and returns its uncompressed bytes.</summary>
        private byte[] ReadFolder(long folderPosition, int dataReserve)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                reader.BaseStream.Position = folderPosition;
                uint firstBlock = reader.ReadUInt32();
                int blockCount = reader.ReadUInt16(), compression = reader.ReadUInt16() & 0x0F;
                if (compression > 1)
                    throw new NotSupportedException("Only stored and MSZIP cabinets can be read.");
                reader.BaseStream.Position = firstBlock;
                var output = new MemoryStream();
                for (int i = 0; i < blockCount; i++)
                {
                    reader.ReadUInt32();
                    int packed = reader.ReadUInt16(), unpacked = reader.ReadUInt16();
                    reader.ReadBytes(dataReserve);
                    byte[] block = reader.ReadBytes(packed);
                    if (compression == 0)
                        output.Write(block, 0, block.Length);
                    else
                        Inflate(block, output, unpacked);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// An MSZIP block is "CK" and a deflate stream that may refer back to the last 32 KB already
        /// unpacked. That history goes in front as one stored deflate block, then is skipped.
        /// </summary>
        private static void Inflate(byte[] block, MemoryStream output, int unpacked)
        {
            if (block[0] != 'C' || block[1] != 'K')
                throw new InvalidDataException("MSZIP block without its CK signature.");
            int historyLength = (int)Math.Min(32768, output.Length);
            var input = new MemoryStream();
            input.WriteByte(0);
            input.Write(BitConverter.GetBytes((ushort)historyLength), 0, 2);
            input.Write(BitConverter.GetBytes((ushort)~historyLength), 0, 2);
            input.Write(output.GetBuffer(), (int)output.Length - historyLength, historyLength);
            input.Write(block, 2, block.Length - 2);
            input.Position = 0;
            byte[] result = new byte[historyLength + unpacked];
            using (var inflater = new DeflateStream(input, CompressionMode.Decompress))
            {
                int read = 0, count;
                while (read < result.Length && (count = inflater.Read(result, read, result.Length - read)) > 0)
                    read += count;
            }
            output.Write(result, historyLength, unpacked);
        }

        private static string ReadString(BinaryReader reader)
        {
            var bytes = new List<byte>();
            for (byte b = reader.ReadByte(); b != 0; b = reader.ReadByte())
                bytes.Add(b);
            return Encoding.UTF8.GetString(bytes.ToArray());
        }
    }
}
