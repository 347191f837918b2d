using System.Collections;

namespace Monocle
{
    /// <summary>
    /// Invisible entity that runs a Coroutine and removes itself once it has finished
    /// </summary>
    public class CoroutineEntity : Entity
    {
        private Coroutine coroutine;

        public CoroutineEntity(IEnumerator funcCall)
            : base()
        {
            Visible = false;
            Add(coroutine = new Coroutine(funcCall));
        }
        
        public override void Update()
        {
            base.Update();
            if (coroutine.Finished)
                RemoveSelf();
        }
    }
}
