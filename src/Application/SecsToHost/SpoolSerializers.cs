using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Torrozo.Semi.Application.SecsToHost
{
    /// <summary>
    /// Keeps the spooled messages (a Queue of SECsMessage) in a file across restarts. The queue
    /// is shared by the threads that spool and despool, so it is synchronized, and it is written
    /// as a plain Queue taken under its lock.
    /// </summary>
    public class QueueSerializer
    {
        public void Serialize(Queue queue, string file)
        {
            lock (queue.SyncRoot)
            {
                SpoolFile.Write(new Queue(queue.ToArray()), file);
            }
        }

        /// <summary>
        /// Reads the queue back; a missing or unreadable file gives an empty queue.
        /// </summary>
        public Queue Deserialize(string file)
        {
            return Queue.Synchronized(SpoolFile.Read(file) as Queue ?? new Queue());
        }
    }

    /// <summary>
    /// Keeps the spooled stream/function list (an ArrayList of "SxFy" keys) in a file.
    /// </summary>
    public class ArrayListSerializer
    {
        public void Serialize(ArrayList list, string file)
        {
            SpoolFile.Write(list, file);
        }

        /// <summary>
        /// Reads the list back; a missing or unreadable file gives an empty list.
        /// </summary>
        public ArrayList Deserialize(string file)
        {
            return SpoolFile.Read(file) as ArrayList ?? new ArrayList();
        }
    }

    internal static class SpoolFile
    {
        internal static void Write(object graph, string file)
        {
            using (FileStream stream = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                new BinaryFormatter().Serialize(stream, graph);
            }
        }

        internal static object Read(string file)
        {
            if (!File.Exists(file))
            {
                return null;
            }
            try
            {
                using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    return new BinaryFormatter().Deserialize(stream);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
