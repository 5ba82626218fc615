/*
 * Describes one task for progress tracking. Its index, log text, description and worker manager
 * are fixed at construction, while the failed step, progress maximum and task state stay settable
 * so they can change as the task runs.
 */
namespace Sitecore.DALSALIA.UI.DC.Data
{
    public class ProgressDatail
    {
        public ProgressDatail(int currentTask, string beforeLog, string description, BackgroundWorkerManager workManager)
        {
            CurrentTask = currentTask;
            BeforeLog = beforeLog;
            Description = description;
            WorkManager = workManager;
        }

        public string BeforeLog { get; private set; }

        public int CurrentTask { get; private set; }

        public string Description { get; private set; }

        public long FailedStep { get; set; }

        public long ProgressMax { get; set; }

        public TaskState TaskState { get; set; }

        public BackgroundWorkerManager WorkManager { get; private set; }
    }
}
