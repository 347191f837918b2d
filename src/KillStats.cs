/*
 * A serializable tally that counts each kill three ways at once: by death type, by the killing
 * character (with -1 for the environment) and by cause. Add bumps one counter in each group
 * through the indexers, which map values to fields and throw on anything unknown.
 * CalculateChecksum folds every field and a salt into one int for tamper checks.
 */
using System;
namespace TowerFall
{
	[Serializable]
	public struct KillStats
	{
		// DeathType
		public ulong Kills;
		public ulong TeamKills;
		public ulong SelfKills;

		// Character Index, -1 is Environment
		public ulong Environment;
		public ulong Green;
		public ulong Blue;
		public ulong Pink;
		public ulong Orange;
		public ulong White;
		public ulong Yellow;
		public ulong Cyan;
		public ulong Purple;

		// Death Cause
		public ulong ArrowKills;
		public ulong ShockKills;
		public ulong ExplosionKills;
		public ulong BramblesKills;
		public ulong JumpedOnKills;
		public ulong LavaKills;
		public ulong SpikeBallKills;
		public ulong OrbKills;
		public ulong SquishKills;
		public ulong CursedBowKills;
		public ulong CountdownKills;
		public ulong EnemyKills;

		public void Add(DeathType type, DeathCause cause, int characterIndex)
		{
			// Each Add bumps exactly one death-type field, so Total equals the number of Add
			// calls.
			this[type]++;
			this[cause]++;
			// Indexes outside -1 to 7 are skipped here rather than thrown by the indexer, though
			// the type and cause counts above are already bumped.
			if (characterIndex >= -1 && characterIndex < 8)
			{
				this[characterIndex]++;
			}
		}

		/// <summary>
		/// Mixes fields with fixed moduli, products and weights, so changing any constant breaks
		/// every checksum stored with it. In the default unchecked context the casts keep only the
		/// low 32 bits and the sum wraps. Example with salt 10: start at 530, then Kills 400 adds
		/// 400 % 353 = 47.
		/// </summary>
		public int CalculateChecksum(int salt)
		{
			var csum = (salt * 53);
			csum += (int)(Kills % (333 + (ulong)salt * 2));
			csum += (int)(TeamKills * SelfKills);
			csum += (int)(Environment % 17);
			csum += (int)(Green * Blue);
			csum += (int)(Pink * White);
			csum += (int)(Orange * Yellow);
			csum += (int)(Cyan * Purple);
			csum += (int)(ArrowKills % ((ulong)salt + 3));
			// Adding 4 keeps the divisor above zero even when ExplosionKills is 0.
			csum += (int)(ShockKills % (ExplosionKills + 4));
			csum += (int)(BramblesKills % 69) * 2;
			csum += (int)(JumpedOnKills % 79) * 5;
			// Negative weights let terms subtract, so the result can be negative.
			csum += (int)(LavaKills % 157) * -3;
			csum += (int)(SpikeBallKills % 67) * 4;
			csum += (int)(OrbKills % 43) * 6;
			csum += (int)(SquishKills % 21) * 11;
			csum += (int)(CursedBowKills % ((ulong)salt + 7)) * 3;
			csum += (int)(CountdownKills % 51) * -7;
			csum += (int)(EnemyKills % 999) * 3;
			return csum;
		}

		public static KillStats operator +(KillStats a, KillStats b)
		{
			return new KillStats()
			{
				Kills = a.Kills + b.Kills,
				TeamKills = a.TeamKills + b.TeamKills,
				SelfKills = a.SelfKills + b.SelfKills,
				Environment = a.Environment + b.Environment,
				Green = a.Green + b.Green,
				Blue = a.Blue + b.Blue,
				Pink = a.Pink + b.Pink,
				Orange = a.Orange + b.Orange,
				White = a.White + b.White,
				Yellow = a.Yellow + b.Yellow,
				Cyan = a.Cyan + b.Cyan,
				Purple = a.Purple + b.Purple,
				ArrowKills = a.ArrowKills + b.ArrowKills,
				ShockKills = a.ShockKills + b.ShockKills,
				ExplosionKills = a.ExplosionKills + b.ExplosionKills,
				BramblesKills = a.BramblesKills + b.BramblesKills,
				JumpedOnKills = a.JumpedOnKills + b.JumpedOnKills,
				LavaKills = a.LavaKills + b.LavaKills,
				SpikeBallKills = a.SpikeBallKills + b.SpikeBallKills,
				OrbKills = a.OrbKills + b.OrbKills,
				SquishKills = a.SquishKills + b.SquishKills,
				CursedBowKills = a.CursedBowKills + b.CursedBowKills,
				CountdownKills = a.CountdownKills + b.CountdownKills,
				EnemyKills = a.EnemyKills + b.EnemyKills
			};
		}

		/// <summary>
		/// Sums only the death-type counters; the character and cause groups count the same kills
		/// again.
		/// </summary>
		public ulong Total
		{
			get { return Kills + TeamKills + SelfKills; }
		}

		/// <summary>
		/// Maps -1 to Environment and 0 to 7 to the eight colour fields in this fixed order; any
		/// other index throws on both get and set.
		/// </summary>
		public ulong this[int characterIndex]
		{
			get
			{
				switch (characterIndex)
				{
					case -1: return Environment;
					case 0: return Green;
					case 1: return Blue;
					case 2: return Pink;
					case 3: return Orange;
					case 4: return White;
					case 5: return Yellow;
					case 6: return Cyan;
					case 7: return Purple;
					default: throw new Exception("Character Index out of range!");
				}
			}
			set
			{
				switch (characterIndex)
				{
					case -1: Environment = value; break;
					case 0: Green = value; break;
					case 1: Blue = value; break;
					case 2: Pink = value; break;
					case 3: Orange = value; break;
					case 4: White = value; break;
					case 5: Yellow = value; break;
					case 6: Cyan = value; break;
					case 7: Purple = value; break;
					default: throw new Exception("Character Index out of range!");
				}
			}
		}

		public ulong this[DeathType type]
		{
			get
			{
				switch (type)
				{
					case DeathType.Normal: return Kills;
					case DeathType.Self: return SelfKills;
					case DeathType.Team: return TeamKills;
					default: throw new Exception("Death Type not recognized!");
				}
			}
			set
			{
				switch (type)
				{
					case DeathType.Normal: Kills = value; break;
					case DeathType.Self: SelfKills = value; break;
					case DeathType.Team: TeamKills = value; break;
					default: throw new Exception("Death Type not recognized!");
				}
			}
		}

		public ulong this[DeathCause cause]
		{
			get
			{
				switch (cause)
				{
					case DeathCause.Arrow: return ArrowKills;
					case DeathCause.Explosion: return ExplosionKills;
					case DeathCause.Brambles: return BramblesKills;
					case DeathCause.JumpedOn: return JumpedOnKills;
					case DeathCause.Shock: return ShockKills;
					case DeathCause.Lava: return LavaKills;
					case DeathCause.SpikeBall: return SpikeBallKills;
					// FallingObject deaths are stored in OrbKills.
					case DeathCause.FallingObject: return OrbKills;
					case DeathCause.Squish: return SquishKills;
					case DeathCause.Curse: return CursedBowKills;
					case DeathCause.Miasma: return CountdownKills;
					case DeathCause.Enemy: return EnemyKills;
					default: throw new Exception("Death Cause not recognized!");
				}
			}
			set
			{
				switch (cause)
				{
					case DeathCause.Arrow: ArrowKills = value; break;
					case DeathCause.Explosion: ExplosionKills = value; break;
					case DeathCause.Brambles: BramblesKills = value; break;
					case DeathCause.JumpedOn: JumpedOnKills = value; break;
					case DeathCause.Shock: ShockKills = value; break;
					case DeathCause.Lava: LavaKills = value; break;
					case DeathCause.SpikeBall: SpikeBallKills = value; break;
					case DeathCause.FallingObject: OrbKills = value; break;
					case DeathCause.Squish: SquishKills = value; break;
					case DeathCause.Curse: CursedBowKills = value; break;
					case DeathCause.Miasma: CountdownKills = value; break;
					case DeathCause.Enemy: EnemyKills = value; break;
					default: throw new Exception("Death Cause not recognized!");
				}
			}
		}
	}
}
