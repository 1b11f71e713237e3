// Stand-in of the VDir engine's query service: searches the records of a VDir's running adapters through
// an endpoint's mapping. See README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CALBEREL.Atlas.Query;
using CALBEREL.Atlas.VDir.Endpoint;
using CALBEREL.Atlas.VDir.Mapping;

namespace CALBEREL.Atlas.VDir.Engine
{
    public class VDEndpointXPS : IVDEndpointXPS
    {
        /// <summary>Result of a query through an endpoint that does not exist.</summary>
        public const int ErrorUnknownEndpoint = -1;
        /// <summary>Result of a query through an endpoint that is not running.</summary>
        public const int ErrorEndpointInactive = -2;

        public static VDEndpointXPS Instance { get; } = new VDEndpointXPS();

        private static VDEngineEndpoint FindEndpoint(string a_endpointName)
        {
            return VDEngine.Instance.VDirs.SelectMany(v => v.Endpoints.Values).FirstOrDefault(e => string.Equals(e.Name, a_endpointName, StringComparison.OrdinalIgnoreCase));
        }

        public int SyncQuery(string a_endpointName, ATQuery a_query, out List<VDRecord> a_results)
        {
            return Query(FindEndpoint(a_endpointName), a_query, out a_results);
        }

        private static int Query(VDEngineEndpoint a_endpoint, ATQuery a_query, out List<VDRecord> a_results)
        {
            a_results = new List<VDRecord>();
            if (a_endpoint == null)
            {
                return ErrorUnknownEndpoint;
            }
            if (a_endpoint.State != VDEndpointState.Running)
            {
                return ErrorEndpointInactive;
            }
            string text = a_query == null ? null : a_query.SearchText;
            var endpointTransferer = new VDTransferer(a_endpoint.Serial.Mapping[VDEngineData.MappingKey]);
            foreach (VDEngineAdapter adapter in VDEngine.Instance.RunningAdapters(a_endpoint.VDirGuid))
            {
                adapter.Statistic.SearchCount++;
                foreach (VDRecord vdirRecord in adapter.GetVDirRecords())
                {
                    if (string.IsNullOrEmpty(text) || vdirRecord.Values.Values.Any(v => v != null && v.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        if (a_endpoint.Serial.SizeLimit > 0 && a_results.Count >= a_endpoint.Serial.SizeLimit)
                        {
                            break;
                        }
                        a_results.Add(endpointTransferer.Transfer(vdirRecord));
                        adapter.Statistic.RecordCount++;
                    }
                }
            }
            a_endpoint.Statistic.SearchCount++;
            a_endpoint.Statistic.RecordCount += a_results.Count;
            return a_results.Count;
        }

        public int SyncQuery(string a_endpointName, ATQuery a_query, out DataTable a_table)
        {
            VDEngineEndpoint endpoint = FindEndpoint(a_endpointName);
            int result = Query(endpoint, a_query, out List<VDRecord> records);
            a_table = new DataTable(a_endpointName);
            if (endpoint != null)
            {
                foreach (VDMappingEntry entry in endpoint.Serial.Mapping[VDEngineData.MappingKey].Entries)
                {
                    a_table.Columns.Add(entry.Key);
                }
            }
            foreach (VDRecord record in records)
            {
                DataRow row = a_table.NewRow();
                foreach (KeyValuePair<string, string> value in record.Values)
                {
                    row[value.Key] = value.Value;
                }
                a_table.Rows.Add(row);
            }
            return result;
        }

        public ArrayList GetAvailableAdapterNames(string a_endpointName, ATQuery a_query)
        {
            VDEngineEndpoint endpoint = FindEndpoint(a_endpointName);
            return new ArrayList(endpoint == null ? new List<string>() : VDEngine.Instance.RunningAdapters(endpoint.VDirGuid).Select(a => a.Name).ToList());
        }

        public SortedList<string, Tuple<string, string>> GetAvailableAdapterInfos(string a_endpointName, ATQuery a_query)
        {
            var result = new SortedList<string, Tuple<string, string>>();
            VDEngineEndpoint endpoint = FindEndpoint(a_endpointName);
            if (endpoint != null)
            {
                foreach (VDEngineAdapter adapter in VDEngine.Instance.RunningAdapters(endpoint.VDirGuid))
                {
                    result.Add(adapter.Name, Tuple.Create(adapter.DisplayName, adapter.GetAdapterType()));
                }
            }
            return result;
        }

        public bool TryIsActive(string a_endpointName, out bool a_isActive)
        {
            VDEngineEndpoint endpoint = FindEndpoint(a_endpointName);
            a_isActive = endpoint != null && endpoint.State == VDEndpointState.Running;
            return endpoint != null;
        }
    }
}
