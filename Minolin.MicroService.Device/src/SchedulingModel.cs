/*
 * Holds the timer settings: State 1 uses TimeInterval minutes, State 2 the TimeDaily times of day.
 */
using System;
using System.Text.Json;

namespace Minolin.MicroService.Device
{
    public class SchedulingModel
    {
        public short State { get; set; }
        public int? TimeInterval { get; set; }
        public TimeSpan[] TimeDaily { get; set; }
    }
}
