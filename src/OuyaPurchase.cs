using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
	public class Purchaser
	{
        public enum Results
        {
            None,
            Success,
            Failure,
            Cancelled
        }

        public Results Result { get; private set; }
        public AggregateException Exception { get; private set; }
        private Action onSuccess;
        private Action onCancel;
        private Action onFailure;

        public Purchaser(Action onSuccess, Action onCancel, Action onFailure)
        {
            this.onSuccess = onSuccess;
            this.onCancel = onCancel;
            this.onFailure = onFailure;
        }

        public void Update()
        {
            Result = Results.Success;
            onSuccess.Invoke();
        }
	}

	public static class OuyaPurchaseData
	{
		public static bool HasBoughtGame = true;
	}
}
