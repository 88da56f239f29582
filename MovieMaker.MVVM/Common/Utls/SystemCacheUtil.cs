using MovieMaker.Models.OperationFlow;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace MovieMaker.Common.Utls
{
    public static class SystemCacheUtil
    {
        /// <summary>
        /// Saves the operation logs as JSON in the cache folder, replacing the last ones saved.
        /// </summary>
        public static void SaveCache(List<OperationLog> operationLogs)
        {
            Directory.CreateDirectory(PathUtils.TimeLineCachePath);
            File.WriteAllText(Path.Combine(PathUtils.TimeLineCachePath, "OperationLogs.json"), JsonConvert.SerializeObject(operationLogs));
        }
    }
}
