/*
 * Settings the log writers read through XmlSerializer. RetainDays feeds the daily writer's
 * cleanup, and FiltersForException feeds the static writer's exception filter.
 */
using System.Collections.Generic;

namespace AboutUtil
{
    public class LogConfiguration
    {
        public string BaseName { get; set; }
        public LogLevel Level { get; set; }
        public long MaxSize { get; set; }
        public int FileCount { get; set; }
        public string LogDirectory { get; set; }
        public int RetainDays { get; set; }
        public List<LogFilterConfiguration> FiltersForException { get; set; }
    }
}
