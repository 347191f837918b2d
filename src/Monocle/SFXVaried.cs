/*
 * A sound with several takes, files NAME_01.wav to NAME_nn.wav, each loaded as its own SFX.
 * Play picks one at random; PlaySpecific plays a chosen take by its file number (1 = NAME_01).
 * Replays record the take that sounded, so they repeat the same one.
 */
namespace Monocle
{
	public class SFXVaried : SFX
	{
		private SFX[] variations;

		public SFXVaried(string filename, int amount, bool obeysMasterPitch = true)
			: base(null, obeysMasterPitch)
		{
			variations = new SFX[amount];
			for (int i = 0; i < amount; i++)
				variations[i] = new SFX(filename + (i < 9 ? "_0" : "_") + (i + 1), obeysMasterPitch);
		}

		public override void Play(float panX = 160, float volume = 1f)
		{
			variations[Calc.Random.Next(variations.Length)].Play(panX, volume);
		}

		public void PlaySpecific(int number, float panX = 160, float volume = 1f)
		{
			variations[number - 1].Play(panX, volume);
		}

		public override void Stop(bool addToList = true)
		{
			foreach (SFX sfx in variations)
				sfx.Stop(addToList);
		}
	}
}
