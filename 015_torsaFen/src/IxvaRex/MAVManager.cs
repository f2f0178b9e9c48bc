/*
 * Keeps a list of MAVConnection objects identified by ConnectionName, and starts or stops each
 * connection's thread as it enters or leaves the list. Adding a name that is already present
 * replaces the old connection. Changes to the list and bulk start or stop run under a lock on the
 * list, while Find and Contains lookups run before taking it.
 */
using System.Collections.Generic;

namespace torsaFen.IxvaRex
{
    internal class MAVManager
    {
        List<MAVConnection> connections = new List<MAVConnection>();

        public bool AddConnection(MAVConnection connectionInterface)
        {
            // A null or empty name returns false, so every stored connection has a non-empty name
            // for the Equals lookups below.
            if (string.IsNullOrEmpty(connectionInterface.ConnectionName))
                return false;

            // string.Equals(string) is an ordinal, case-sensitive comparison, so "Link" and "link"
            // count as different connections.
            MAVConnection existingConnectionInterface = connections.Find(x => x.ConnectionName.Equals(connectionInterface.ConnectionName));
            if (existingConnectionInterface != null)
            {
                lock (connections)
                {
                    // The new connection starts before the old one stops, so for a moment both
                    // threads run under the same name.
                    connectionInterface.StartConnectionThread();
                    connections.Add(connectionInterface);
                    existingConnectionInterface.StopConnectionThread();
                    connections.Remove(existingConnectionInterface);
                }

                return true;
            }

            lock (connections)
            {
                connectionInterface.StartConnectionThread();
                connections.Add(connectionInterface);
            }

            // Returns true both for a fresh add and for a replacement.
            return true;
        }

        public bool RemoveConnection(MAVConnection connectionInterface)
        {
            // A connection that is not in the list returns false, and its thread is left as it is.
            if (connections.Contains(connectionInterface))
            {
                lock (connections)
                {
                    connectionInterface.StopConnectionThread();
                    connections.Remove(connectionInterface);
                }
                return true;
            }
            return false;
        }

        public bool RemoveConnectionByName(string name)
        {
            MAVConnection connectionInterface = connections.Find(x => x.ConnectionName.Equals(name));
            if (connectionInterface != null)
            {
                lock (connections)
                {
                    connectionInterface.StopConnectionThread();
                    connections.Remove(connectionInterface);
                }
                return true;
            }
            return false;
        }

        public bool RemoveAll()
        {
            lock (connections)
            {
                foreach (var connection in connections)
                {
                    connection.StopConnectionThread();
                }
                connections.Clear();
            }
            return true;
        }

        public void StartAllConnections()
        {
            lock (connections)
            {
                foreach (var connection in connections)
                {
                    connection.StartConnectionThread();
                }
            }
        }

        public void StopAllConnections()
        {
            lock (connections)
            {
                foreach (var connection in connections)
                {
                    connection.StopConnectionThread();
                }
            }
        }

        public List<MAVConnection> GetAllConnections()
        {
            // This hands back the live list, not a copy, so callers who change it bypass the lock.
            return connections;
        }

        public MAVConnection GetByName(string name)
        {
            // Returns the first match, or null when no connection has that name.
            return connections.Find(x => x.ConnectionName.Equals(name));
        }
    }
}
