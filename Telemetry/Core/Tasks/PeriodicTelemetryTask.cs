using System;
using EPNetUtils.Helper.Tasks;
using Telemetry.Core;
using EPNetUtils.Helper;

namespace Telemetry.Core.Tasks
{
    /// <summary>
    /// A scheduled task that sends telemetry data periodically.
    /// </summary>
    public class PeriodicTelemetryTask : ScheduledTask
    {
        /// <summary>
        /// The data to be sent.
        /// </summary>
        protected TelemetryData _data;

        /// <summary>
        /// Initializes a new instance of the <see cref="PeriodicTelemetryTask" /> class.
        /// </summary>
        /// <param name="name">The name of the telemetry task.</param>
        /// <param name="type">The type of the telemetry task.</param>
        /// <param name="period">How long the time should be</param>
        /// <param name="data">The telemetry data that should be sent.</param>
        public PeriodicTelemetryTask(string name, Enum type, TimeSpan period, TelemetryData data = null)
        {
            // The type argument is not used here; with null data Run sends nothing.
            _data = data;
            taskName = name;
            // The first run is due as soon as the task is scheduled, not one period later.
            startsAt = DateTime.Now;
            occursEach = period;
            // Int32.MaxValue occurrences means the task repeats for as long as it stays scheduled.
            occurTimes = Int32.MaxValue;
        }

        /// <summary>
        /// A callback for ScheduledTask that sends telemetry data.
        /// </summary>
        public override void Run(object state)
        {
            if(_data != null)
            {
                EPTelemetry.Instance.InternalPostTelemetry(_data);
            }
        }
    }

    public class PeriodicPingTask : PeriodicTelemetryTask
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PeriodicTelemetryTask" /> class.
        /// </summary>
        /// <param name="name">The name of the telemetry task.</param>
        /// <param name="type">The type of the telemetry task.</param>
        /// <param name="period">How long the time should be</param>
        public PeriodicPingTask(string name, Enum type, TimeSpan period) : base(name, type, period) 
        {
            // Runs after the base constructor has set _data to null, replacing it with a record
            // built once, so every ping resends the same values.
            _data = new TelemetryData(type);
            _data.strField6 = AssemblyHelper.GetEntryAssemblyVersion();
            // These are raw user and machine names put into the record data, separate from the
            // hashed or plain names in CommonDetaitls.
            _data.strField8 = Environment.UserName;
            _data.strField9 = Environment.MachineName;
            _data.strField10 = DomainHelper.GetOrganizationDomain();
            _data.metaData1 = String.Format("OS: {0} {1}, Model: {2}, SystemType: {3}, Chassis: {4}", 
                                                        ComputerInfoHelper.ToString(ComputerInfoHelper.GetOSVersion()),
                                                        ComputerInfoHelper.ToString(ComputerInfoHelper.GetOSArchitecture()),
                                                        ComputerInfoHelper.ToString(ComputerInfoHelper.GetModel()),
                                                        ComputerInfoHelper.ToString(ComputerInfoHelper.GetSystemType()),
                                                        ComputerInfoHelper.ToString(ComputerInfoHelper.GetChassisType()));
        }

        public override void Run(object state)
        {
            // _data is always set by the constructor, so no null check is needed.
            EPTelemetry.Instance.InternalPostTelemetry(_data);
        }
    }

    public class WeeklyPingTask : PeriodicPingTask
    {
        /// <summary>
        /// A TimeSpan of seven days, zero hours, minutes and seconds.
        /// </summary>
        public WeeklyPingTask(string name, Enum type) : base(name, type, new TimeSpan(7,0,0,0)) { }
    }
}
