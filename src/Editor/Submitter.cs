/*
 * Runs the Submit method as a background task, and adds a SubmitProgress display to the scene that
 * holds this submitter. The owner must call Update repeatedly. Once the task has ended, Update
 * sets Finished, disposes the task and detaches from the scene by clearing scene.Submitter.
 */
using System.Threading.Tasks;

namespace TowerFall.Editor
{
    public class Submitter
    {
        private EditorSubmit scene;
        private Tower tower;
        private Task task;

        public bool Finished { get; private set; }
        public bool Success { get; private set; }
        public string Message { get; private set; }
        public bool IsUpdateSubmission { get; private set; }

        public Submitter(EditorSubmit scene)
        {
            this.scene = scene;
            this.tower = scene.Tower;
            scene.Add(new SubmitProgress(this));
            
            // The task starts at once, so the constructor returns while Submit runs on a
            // thread-pool thread.
            task = Task.Factory.StartNew(Submit);
        }

        public void Update()
        {
            // The task counts as ended whether it completed, was canceled or faulted. Finished is
            // set in every one of these cases, so it does not mean the submission succeeded.
            if (task.IsCompleted || task.IsCanceled || task.IsFaulted)
            {
                Finished = true;
                task.Dispose();
                Dispose();
            }
        }

        public void Dispose()
        {
            // Clearing the scene's reference is how this submitter detaches itself. The
            // SubmitProgress entity added in the constructor is not removed here.
            scene.Submitter = null;
        }

        private void Submit()
        {
        }
    }
}
