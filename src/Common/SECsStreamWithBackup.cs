/*
 * Write-only stream over one log file that moves it into numbered backups once it reaches a size
 * limit. The constructor opens the file and rolls at once if the file is already at the limit.
 * Write either fills the file exactly to the limit and rolls as often as needed, or, with
 * CanSplitData off, rolls before any write that would overflow. Roll shifts name to name.001,
 * name.001 to name.002 and so on, dropping the oldest.
 */
using System;
using System.IO;

namespace Torrozo.Semi.Common
{
    /// <summary>
    /// Write-only file stream. Before the file would pass maxFileLength it is moved to a numbered
    /// backup (name.001 is the newest) and a new file is started; at most maxFileCount backups are kept.
    /// </summary>
    public class SECsStreamWithBackup : Stream
    {
        private string fileName;
        private long maxFileLength;
        private int maxFileCount;
        private FileStream stream;
        private bool canSplitData = true;

        public SECsStreamWithBackup(string fileName, long maxFileLength, int maxFileCount, FileMode mode)
        {
            // Callers build paths with '\'; map it where that is not the separator.
            this.fileName = fileName.Replace('\\', Path.DirectorySeparatorChar);
            this.maxFileLength = maxFileLength;
            this.maxFileCount = maxFileCount;
            stream = new FileStream(this.fileName, mode, FileAccess.Write, FileShare.ReadWrite);
            // An empty file never rolls here, even when maxFileLength is zero.
            if (stream.Length > 0 && stream.Length >= maxFileLength)
                Roll();
        }

        /// <summary>False: one Write never spans two files. True: fill the file, then roll.</summary>
        public bool CanSplitData
        {
            get { return canSplitData; }
            set { canSplitData = value; }
        }

        private string Backup(int index)
        {
            // Index 0 is the live file, and 3 gives fileName + ".003".
            return index == 0 ? fileName : fileName + "." + index.ToString("000");
        }

        private void Roll()
        {
            stream.Close();
            // The oldest slot is cleared first, and moves run from the highest index down so each
            // rename targets a free name. With maxFileCount 10, .009 becomes .010 before .008
            // becomes .009.
            File.Delete(Backup(maxFileCount));
            for (int i = maxFileCount - 1; i >= 0; i--)
            {
                if (File.Exists(Backup(i)))
                    File.Move(Backup(i), Backup(i + 1));
            }
            stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Split mode, worked: with a limit of 100 and the file at 90, a count of 25 writes 10
            // bytes and rolls, leaving 15 for the final write into the new file. A zero or
            // negative limit disables splitting.
            while (canSplitData && maxFileLength > 0 && stream.Length + count > maxFileLength)
            {
                int part = (int)Math.Max(0, maxFileLength - stream.Length);
                stream.Write(buffer, offset, part);
                offset += part;
                count -= part;
                Roll();
            }
            // Whole-write mode: at 90 of 100, a 25-byte write rolls first and lands whole in the
            // new file. A write larger than the limit into an empty file is kept whole.
            if (stream.Length > 0 && stream.Length + count > maxFileLength)
                Roll();
            stream.Write(buffer, offset, count);
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { return stream.Length; } }

        public override long Position
        {
            get { return stream.Position; }
            set { throw new NotSupportedException(); }
        }

        public override void Flush()
        {
            stream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                stream.Close();
            base.Dispose(disposing);
        }
    }
}
