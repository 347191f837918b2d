/*
 * Treasure chest. It stays hidden until it appears: after its timer (AppearModes.Time) or when the
 * level calls EventSpawn (AppearModes.Event). Then it falls to the floor and waits for an archer to
 * touch it, or for an orb or icicle to break it; an AutoOpen chest opens itself on landing. Opening
 * throws its pickups out on top. Large and Bottomless chests are drawn twice the size; a Bottomless
 * chest closes again after a while and gives its treasure once more, the others fade out.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
	public class TreasureChest : Actor
	{
		public enum Types { Normal, Large, AutoOpen, Bottomless }
		public enum AppearModes { Time, Event }

		private const float GRAVITY = 0.3f;
		private const float MAX_FALL = 4f;
		private const int REFILL_TIME = 120;
		private const int VANISH_DELAY = 60;

		private Types type;
		private AppearModes appearMode;
		private Pickups[] pickups;
		private float appearTimer;
		private bool appeared;
		private bool opened;
		private float vSpeed;
		private Sprite<int> sprite;
		private Action<Platform> onLand;

		public TreasureChest(Vector2 position, Types type, AppearModes appearMode, Pickups pickup, int timer = 0)
			: this(position, type, appearMode, new Pickups[] { pickup }, timer)
		{
		}

		public TreasureChest(Vector2 position, Types type, AppearModes appearMode, Pickups[] pickups, int timer = 0)
			: base(position)
		{
			this.type = type;
			this.appearMode = appearMode;
			this.pickups = pickups;
			appearTimer = timer;
			Depth = TFGame.DEPTH_CHEST;
			ScreenWrap = true;
			Tag(GameTags.TreasureChest, GameTags.PlayerCollider);

			bool big = IsBig;
			Collider = big ? new WrapHitbox(20f, 20f, -10f, -15f) : new WrapHitbox(10f, 10f, -5f, -5f);

			sprite = new Sprite<int>(TFGame.Atlas["treasureChest"], 10, 10, 0);
			sprite.Add(0, 0f, new int[] { 0 });
			sprite.Add(1, 0.2f, false, new int[] { 1, 2, 3 });
			sprite.Play(0, false);
			sprite.Origin = new Vector2(5f, 10f);
			sprite.Position = Vector2.UnitY * 5f;
			if (big)
				sprite.Scale = Vector2.One * 2f;
			Add(sprite);

			Visible = Collidable = false;
			onLand = OnLand;
		}

		private bool IsBig
		{
			get { return type == Types.Large || type == Types.Bottomless; }
		}

		public override void Update()
		{
			base.Update();
			if (!appeared)
			{
				if (appearMode == AppearModes.Time)
				{
					appearTimer -= Engine.TimeMult;
					if (appearTimer <= 0f)
						Appear();
				}
				return;
			}

			if (CheckBelow())
			{
				if (type == Types.AutoOpen && !opened)
					OpenChest(-1);
			}
			else
			{
				vSpeed = Math.Min(vSpeed + GRAVITY * Engine.TimeMult, MAX_FALL);
				MoveV(vSpeed * Engine.TimeMult, onLand);
			}
		}

		/// <summary>
		/// Makes an event chest appear now.
		/// </summary>
		public void EventSpawn()
		{
			Appear();
		}

		private void Appear()
		{
			if (appeared)
				return;
			appeared = true;
			Visible = Collidable = true;
			if (IsBig)
				Sounds.sfx_chestSpecAppear.Play(X);
			else
				Sounds.sfx_chestAppearSmall.Play(X);
		}

		private void OnLand(Platform platform)
		{
			if (vSpeed > 1f)
				(IsBig ? Sounds.sfx_chestDropBig : Sounds.sfx_chestDropSmall).Play(X);
			vSpeed = 0f;
		}

		public override void OnPlayerCollide(Player player)
		{
			if (type != Types.AutoOpen)
				OpenChest(player.PlayerIndex);
		}

		/// <summary>
		/// Opens the chest for the given player (-1 for nobody) and throws out its treasure.
		/// </summary>
		public void OpenChest(int playerIndex)
		{
			if (opened || !appeared)
				return;
			opened = true;
			Collidable = false;
			sprite.Play(1, true);
			if (IsBig)
				Sounds.sfx_chestSpecOpen.Play(X);
			else
				Sounds.sfx_unlockChest.Play(X);

			Vector2 from = Position - Vector2.UnitY * 4f;
			Vector2 target = Pickup.GetTargetPositionFromChest(Level, from);
			for (int i = 0; i < pickups.Length; i++)
			{
				Vector2 spread = Vector2.UnitX * 12f * (i - (pickups.Length - 1) / 2f);
				Level.Add(Pickup.CreatePickup(from, target + spread, pickups[i], playerIndex));
			}

			if (type == Types.Bottomless)
				Alarm.Set(this, REFILL_TIME, () =>
				{
					opened = false;
					Collidable = true;
					sprite.Play(0, true);
				}, Alarm.AlarmMode.Oneshot);
			else
				Alarm.Set(this, VANISH_DELAY, () => Flash(30, RemoveSelf), Alarm.AlarmMode.Oneshot);
		}
	}
}
