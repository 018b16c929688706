/*
 * Registers, runs and deletes tasks in the root folder of the Task Scheduler by name. Every call
 * connects a new service object, and no state is kept between calls. A task must be registered
 * with CreateInstantTask before StartTask or RemoveTask can find it by that name. Any failure,
 * such as an unknown name, is caught and logged only while debugging is on, so callers cannot tell
 * whether a call worked.
 */
using System;
using IXVEVO.SupportFramework.Common.Utilities;

namespace LordaRix.ScheduleTask
{
    /// <summary>
    /// One-time tasks of the Task Scheduler (its COM API, late bound), run as the logged-on user without elevation.
    /// </summary>
    static class TaskCreator
    {
        private const int TASK_ACTION_EXEC = 0;
        /// <summary>
        /// The value 6 combines the create flag (2) and the update flag (4), so registering an
        /// existing name replaces that task.
        /// </summary>
        private const int TASK_CREATE_OR_UPDATE = 6;
        private const int TASK_LOGON_INTERACTIVE_TOKEN = 3;
        private const int TASK_RUNLEVEL_LUA = 0;

        private static dynamic ConnectService()
        {
            dynamic service = Activator.CreateInstance(Type.GetTypeFromProgID("Schedule.Service"));
            // Connect with no arguments binds to the local scheduler as the current user.
            service.Connect();
            return service;
        }

        public static void CreateInstantTask(string name, string description, string exePath, string arguments)
        {
            try
            {
                dynamic service = ConnectService();
                // NewTask takes a reserved flags argument that must be 0.
                dynamic task = service.NewTask(0);
                task.RegistrationInfo.Description = description;
                task.Principal.LogonType = TASK_LOGON_INTERACTIVE_TOKEN;
                task.Principal.RunLevel = TASK_RUNLEVEL_LUA;
                // Without this setting, the task would not start while the machine runs on
                // battery.
                task.Settings.DisallowStartIfOnBatteries = false;

                dynamic action = task.Actions.Create(TASK_ACTION_EXEC);
                action.Path = exePath;
                action.Arguments = arguments;

                // The null user and password together with the interactive token logon make the
                // task run in the session of the logged-on user.
                service.GetFolder("\\").RegisterTaskDefinition(name, task, TASK_CREATE_OR_UPDATE, null, null, TASK_LOGON_INTERACTIVE_TOKEN);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in CreateInstantTask: " + ex.ToString(), DebugLog.IndentType.None);
                }
            }
        }

        public static void StartTask(string name)
        {
            try
            {
                // Run(null) starts the task at once and passes it no parameters.
                ConnectService().GetFolder("\\").GetTask(name).Run(null);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in StartTask: " + ex.ToString(), DebugLog.IndentType.None);
                }
            }
        }

        public static void RemoveTask(string name)
        {
            try
            {
                // DeleteTask takes a reserved flags argument that must be 0.
                ConnectService().GetFolder("\\").DeleteTask(name, 0);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in RemoveTask: " + ex.ToString(), DebugLog.IndentType.None);
                }
            }
        }
    }
}
