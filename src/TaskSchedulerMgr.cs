namespace CalsaLix
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.IO;
    using MagRes;
    using Microsoft.Win32.TaskScheduler;

    internal class TaskSchedulerMgr
    {
        #region Members
        private const string _MAGICIAN_TASKSCHEDULER_NAME_ = @"\CalsaLix";
        private const string _TASKSCHEDULER_XML_FILENAME_ = @"\ScheduleMagician.xml";
        private const string _CALSALIX_MACRO_ = "CalsaLix";

        private string magicianDir =
            System.IO.Path.GetDirectoryName(
                System.Reflection.Assembly.GetExecutingAssembly().Location);
        #endregion Members


        #region Methods

        /// <summary>
        /// if toEnable is true, enable taskscheduler.
        /// if toEnable is false, disable taskscheduler.
        /// </summary>
        /// <param name="toEnable"></param>
        public bool EnableTaskScheduler(bool toEnable)
        {
            using (TaskService ts = new TaskService())
            {
                try
                {
                    // Get the service on the local machine
                    Microsoft.Win32.TaskScheduler.Task magicianTask = ts.GetTask(_MAGICIAN_TASKSCHEDULER_NAME_);
                    // A missing task counts as a failure here; only GetTaskSchedulerStatus imports
                    // it.
                    if (magicianTask == null)
                    {
                        return false;
                    }
                    // Enables or disables the task in place without registering it again.
                    magicianTask.Enabled = toEnable;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Get task sheduler status
        /// </summary>
        /// <returns></returns>
        public eTaskSche GetTaskSchedulerStatus()
        {
            eTaskSche taskStatus;
            using (TaskService ts = new TaskService())
            {
                try
                {
                    // Get the service on the local machine
                    Microsoft.Win32.TaskScheduler.Task magicianTask = ts.GetTask(_MAGICIAN_TASKSCHEDULER_NAME_);
                    // When the task is missing it is imported from the XML file beside the
                    // executable and then looked up again.
                    if (magicianTask == null)
                    {
                        // register task if it doesn't exist in the local machine
                        // import task from xml, which is located in the application folder
                        Microsoft.Win32.TaskScheduler.Task task
                                = ts.RootFolder.ImportTask(_CALSALIX_MACRO_, magicianDir + _TASKSCHEDULER_XML_FILENAME_);

                        // InteractiveToken runs the task as the logged-on user, so the app starts
                        // in that user's session.
                        task.Definition.Principal.LogonType = TaskLogonType.InteractiveToken;
                        task.RegisterChanges();

                        // try again!
                        magicianTask = ts.GetTask(_MAGICIAN_TASKSCHEDULER_NAME_);
                    }
                    // If the lookup still finds nothing after the import, this throws and the
                    // status becomes ERROR.
                    if (magicianTask.Enabled)
                    {
                        taskStatus = eTaskSche.eTaskSche_ENABLED;
                    }
                    else
                    {
                        taskStatus = eTaskSche.eTaskSche_DISABLED;
                    }
                }
                catch (Exception)
                {
                    // Any scheduler or import failure is reported as ERROR rather than passed to
                    // the caller.
                    return eTaskSche.eTaskSche_ERROR;
                }
            }
            return taskStatus;
        }

        #endregion Methods
    }

}
