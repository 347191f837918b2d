/*
 * Loads one character's sound set from .wav files named by a shared prefix, leaving a field null
 * whenever its file is absent. When an original set is passed, every public field still null
 * afterwards is filled by reflection from that set, so a variant character falls back to the base
 * character's sounds. GetDeath maps a death cause to one of the loaded sounds.
 */
using System;
using System.IO;
using System.Reflection;
using Monocle;

namespace TowerFall
{
	public class CharacterSounds
	{
		public string Prefix { get; private set; }

		public SFXVaried Ready;
		public SFX Deselect, Aim, AimCancel, AimDir, ArrowGrab, ArrowRecover, Die, DieBomb, DieEnv, DieLaser, DieStomp, Duck, FireArrow, Grab, Jump, Land, NoFire;
		public SFX ArrowSteal, Revive;
		public SFXLooped WallSlide, Sleep;

		public CharacterSounds(string prefix, CharacterSounds original = null)
		{
			Prefix = prefix + "_";

			Ready = LoadVaried("READY");
			Deselect = Load("DESELECT");
			Aim = Load("AIM");
			AimCancel = Load("AIM_CANCEL");
			AimDir = Load("AIM_DIR");
			ArrowGrab = Load("ARROW_GRAB");
			ArrowRecover = Load("ARROW_RECOVER");
			Die = Load("DIE");
			DieBomb = Load("DIE_BOMB");
			DieEnv = Load("DIE_ENV");
			DieLaser = Load("DIE_LASER");
			DieStomp = Load("DIE_STOMP");
			Duck = LoadWithVariedBackup("DUCK");
			FireArrow = Load("FIRE_ARROW");
			Grab = Load("GRAB");
			Jump = Load("JUMP");
			Land = Load("LAND");
			NoFire = Load("NOFIRE");
			WallSlide = LoadLooped("WALLSLIDE_LOOP");
			ArrowSteal = Load("ARROW_STEAL");
			Sleep = LoadLooped("SLEEP_LOOP");
			Revive = LoadWithVariedBackup("REVIVE");

			if (original != null)
			{
				FieldInfo field;
				FieldInfo[] fields = GetType().GetFields();
				for (int i = 0; i < fields.Length; i++)
				{
					field = fields[i];
					// Only fields are copied, so Prefix, a property, keeps this set's own value. A
					// sound missing from both sets stays null.
					if (field.GetValue(this) == null)
						field.SetValue(this, field.GetValue(original));
				}
			}
		}

		public SFX GetDeath(DeathCause deathType, bool laser)
		{
			switch (deathType)
			{
				case DeathCause.Arrow:
					return laser ? DieLaser : Die;

				case DeathCause.Explosion:
					return DieBomb;

				case DeathCause.JumpedOn:
					return DieStomp;

				case DeathCause.Brambles:
				case DeathCause.Lava:
				case DeathCause.Shock:
				case DeathCause.SpikeBall:
				case DeathCause.FallingObject:
				case DeathCause.Squish:
				case DeathCause.Curse:
				case DeathCause.Miasma:
				case DeathCause.Enemy:
				case DeathCause.Chalice:
					return DieEnv;
			}

			// Any cause not listed above, including enum values added later, throws instead of
			// returning null.
			throw new Exception("Death type has no sound!");
		}

		public SFX Load(string name)
		{
			if (Exists(name))
				return new SFX(Prefix + name, true);
			return null;
		}

		public SFX LoadWithVariedBackup(string name)
		{
			if (Exists(name))
				return new SFX(Prefix + name, true);
			return LoadVaried(name);
		}

		public SFXVaried LoadVaried(string name)
		{
			int variantCount = 0;
			// Counts consecutive numbered files starting at _01. If X_01 and X_02 exist but X_03
			// does not, variantCount ends at 2. A missing _01 gives null even when later numbers exist.
			while (Exists(name + VariedSuffix(variantCount)))
				variantCount++;
			if (variantCount > 0)
				return new SFXVaried(Prefix + name, variantCount, true);
			return null;
		}

		public SFXLooped LoadLooped(string name)
		{
			if (Exists(name))
				return new SFXLooped(Prefix + name, true);
			return null;
		}

		private bool Exists(string name)
		{
			return File.Exists(Audio.LOAD_PREFIX + Prefix + name + ".wav");
		}

		private string VariedSuffix(int index)
		{
			// The suffix is one-based and padded to two digits: 0 gives "_01" and 9 gives "_10".
			index++;
			if (index < 10)
				return "_0" + index;
			return "_" + index;
		}
	}
}
