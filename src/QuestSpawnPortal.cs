/*
 * Enemy spawn portal that queues enemy type names and creates each enemy when its spawn animation
 * reaches a set frame. Appear and Disappear grow and shrink the sprite and its light with tweens.
 * SpawnEnemy and AppearAndSpawn enqueue names and start the spawn animation. FinishSpawn, hooked
 * to the sprite's frame changes, dequeues one name, adds the matching enemy to the level, and then
 * either replays the animation for the next name or returns to idle. The autoDisappear flag, set
 * by AppearAndSpawn and cleared by SpawnEnemy, decides whether the portal closes itself once the
 * queue empties.
 */
using System;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall;

public class QuestSpawnPortal : LevelEntity
{
	private Sprite<int> sprite;
	private bool appeared;
	private Queue<string> toSpawn;
	private Facing lastFacing;
	private bool autoDisappear;
	private Wiggler spawnWiggler;
	private Counter addCounter;

	public Vector2[] Nodes;

	public QuestSpawnPortal(Vector2 position, Vector2[] nodes)
		: base(position)
	{
		Depth = 0;
		Nodes = nodes;
		lastFacing = Facing.Right;
		Tag(GameTags.LightSource);
		LightColor = Calc.Invert(Calc.HexToColor("FF2EFC"));
		// Light alpha and sprite scale start at zero, so the portal is invisible until Appear
		// tweens them up.
		LightAlpha = 0f;
		sprite = TFGame.SpriteData.GetSpriteInt("SpawnPortal");
		sprite.Play(0, restart: false);
		// Called on every frame change of the sprite; FinishSpawn itself filters for the one frame
		// that releases an enemy.
		sprite.OnFrameChange = FinishSpawn;
		Add(sprite);
		toSpawn = new Queue<string>();
		sprite.Scale = Vector2.Zero;
		appeared = false;
		spawnWiggler = Wiggler.Create(40, 4f);
		Add(spawnWiggler);
		// Set to 2 after each spawn; while it tests true, QueuedSpawns counts one extra, so the
		// enemy just released still counts for that short window.
		addCounter = new Counter();
	}

	public override void Update()
	{
		base.Update();
		if (addCounter)
		{
			addCounter.Update();
		}
	}

	public override void Render()
	{
		Vector2 scale = sprite.Scale;
		// Temporarily enlarges the sprite by the wiggler: a value of 0.5 gives 1.15 times the
		// tweened scale, and the original scale is restored after drawing.
		sprite.Scale *= 1f + spawnWiggler.Value * 0.3f;
		base.Render();
		sprite.Scale = scale;
	}

	public bool Appear()
	{
		// Returns false if already shown, leaving any running tween untouched.
		if (appeared)
		{
			return false;
		}
		appeared = true;
		// Drops any running appear or disappear tween so the two never fight over scale and light
		// alpha.
		Remove<Tween>();
		Sounds.sfx_portalAppear.Play(X);
		Tween obj = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackOut, 40, start: true);
		obj.OnUpdate = delegate(Tween t)
		{
			sprite.Scale = Vector2.One * t.Eased;
			LightAlpha = t.Eased;
		};
		Add(obj);
		// When names are already queued, as in AppearAndSpawn, the spawn animation starts only
		// after the 40-long grow-in completes.
		if (toSpawn.Count > 0)
		{
			Tween obj2 = obj;
			obj2.OnComplete = delegate
			{
				Sounds.sfx_portalSpawn.Play(X);
				sprite.Play(1, restart: true);
			};
		}
		return true;
	}

	public int QueuedSpawns => addCounter ? (toSpawn.Count + 1) : toSpawn.Count;

	public void SpawnEnemy(string enemy)
	{
		// Starts the spawn animation only from an empty queue, so an animation already cycling
		// through queued spawns is not restarted; this holds whether or not the portal has
		// appeared.
		if (toSpawn.Count == 0)
		{
			sprite.Play(1, restart: true);
		}
		toSpawn.Enqueue(enemy);
		// A direct spawn cancels any pending auto-close, so the portal stays open after its queue
		// empties.
		autoDisappear = false;
	}

	public void AppearAndSpawn(string enemy)
	{
		toSpawn.Enqueue(enemy);
		autoDisappear = true;
		Appear();
	}

	private void FinishSpawn(Sprite<int> sprite)
	{
		// Acts only on frame 25 of animation 1 and only with a name queued; after ForceCancel
		// empties the queue this returns at once.
		if (sprite.CurrentAnimID != 1 || sprite.CurrentFrame != 25 || toSpawn.Count == 0)
		{
			return;
		}
		Facing facing;
		// A portal exactly at X 160 alternates facing, Right then Left and so on; otherwise
		// enemies face the centre, so X 100 gives Right and X 220 gives Left.
		if (X == 160f)
		{
			facing = lastFacing;
			lastFacing = ((lastFacing == Facing.Left) ? Facing.Right : Facing.Left);
		}
		else
		{
			facing = ((!(X < 160f)) ? Facing.Left : Facing.Right);
		}
		string enemy = toSpawn.Dequeue();
		// Worms and slimes spawn 5 below the portal, cultists 8 and skeletons 2; the other types
		// use the portal position itself.
		switch (enemy)
		{
		case "Worm":
			base.Level.Add(new Worm(Position + new Vector2(0f, 5f)));
			break;
		case "Mole":
			base.Level.Add(new Mole(Position, facing));
			break;
		case "TechnoMage":
			base.Level.Add(new TechnoMage(Position, facing));
			break;
		case "FlamingSkull":
			base.Level.Add(new FlamingSkull(Position, facing));
			break;
		case "Exploder":
			base.Level.Add(new Exploder(Position, facing, Nodes));
			break;
		case "Birdman":
			base.Level.Add(new Birdman(Position, facing, darkWorld: false));
			break;
		case "DarkBirdman":
			base.Level.Add(new Birdman(Position, facing, darkWorld: true));
			break;
		case "EvilCrystal":
			base.Level.Add(new EvilCrystal(Position, facing, EvilCrystal.CrystalColors.Red, Nodes));
			break;
		case "BlueCrystal":
			base.Level.Add(new EvilCrystal(Position, facing, EvilCrystal.CrystalColors.Blue, Nodes));
			break;
		case "BoltCrystal":
			base.Level.Add(new EvilCrystal(Position, facing, EvilCrystal.CrystalColors.Green, Nodes));
			break;
		case "PrismCrystal":
			base.Level.Add(new EvilCrystal(Position, facing, EvilCrystal.CrystalColors.Pink, Nodes));
			break;
		case "Ghost":
			base.Level.Add(new Ghost(Position, facing, Nodes, Ghost.GhostTypes.Blue));
			break;
		case "GreenGhost":
			base.Level.Add(new Ghost(Position, facing, Nodes, Ghost.GhostTypes.Green));
			break;
		case "Elemental":
			base.Level.Add(new Ghost(Position, facing, Nodes, Ghost.GhostTypes.Fire));
			break;
		case "GreenElemental":
			base.Level.Add(new Ghost(Position, facing, Nodes, Ghost.GhostTypes.GreenFire));
			break;
		case "Slime":
			base.Level.Add(new Slime(Position + new Vector2(0f, 5f), facing, Slime.SlimeColors.Green));
			break;
		case "RedSlime":
			base.Level.Add(new Slime(Position + new Vector2(0f, 5f), facing, Slime.SlimeColors.Red));
			break;
		case "BlueSlime":
			base.Level.Add(new Slime(Position + new Vector2(0f, 5f), facing, Slime.SlimeColors.Blue));
			break;
		case "Bat":
			base.Level.Add(new Bat(Position, facing, Bat.BatType.Eye));
			break;
		case "BombBat":
			base.Level.Add(new Bat(Position, facing, Bat.BatType.Bomb));
			break;
		case "SuperBombBat":
			base.Level.Add(new Bat(Position, facing, Bat.BatType.SuperBomb));
			break;
		case "Crow":
			base.Level.Add(new Bat(Position, facing, Bat.BatType.Bird));
			break;
		case "Cultist":
			base.Level.Add(new Cultist(Position + new Vector2(0f, 8f), facing, Cultist.CultistTypes.Normal));
			break;
		case "ScytheCultist":
			base.Level.Add(new Cultist(Position + new Vector2(0f, 8f), facing, Cultist.CultistTypes.Scythe));
			break;
		case "BossCultist":
			base.Level.Add(new Cultist(Position + new Vector2(0f, 8f), facing, Cultist.CultistTypes.Boss));
			break;
		case "Skeleton":
			base.Level.Add(new Skeleton(Position + new Vector2(0f, 2f), facing));
			break;
		case "SkeletonS":
			base.Level.Add(new Skeleton(Position + new Vector2(0f, 2f), facing, ArrowTypes.Normal, special: true));
			break;
		case "BombSkeleton":
			base.Level.Add(new Skeleton(Position + new Vector2(0f, 2f), facing, ArrowTypes.Bomb));
			break;
		case "BombSkeletonS":
			base.Level.Add(new Skeleton(Position + new Vector2(0f, 2f), facing, ArrowTypes.Bomb, special: true));
			break;
		case "LaserSkeleton":
			base.Level.Add(new Skeleton(Position + new Vector2(0f, 2f), facing, ArrowTypes.Laser));
			break;
		case "LaserSkeletonS":
			base.Level.Add(new Skeleton(Position + new Vector2(0f, 2f), facing, ArrowTypes.Laser, special: true));
			break;
		case "MimicSkeleton":
			base.Level.Add(new Skeleton(Position + new Vector2(0f, 2f), facing, ArrowTypes.Normal, false, wings: false, mimic: true));
			break;
		case "DrillSkeleton":
			base.Level.Add(new Skeleton(Position + new Vector2(0f, 2f), facing, ArrowTypes.Drill));
			break;
		case "DrillSkeletonS":
			base.Level.Add(new Skeleton(Position + new Vector2(0f, 2f), facing, ArrowTypes.Drill, special: true));
			break;
		case "BoltSkeleton":
			base.Level.Add(new Skeleton(Position + new Vector2(0f, 2f), facing, ArrowTypes.Bolt));
			break;
		case "BoltSkeletonS":
			base.Level.Add(new Skeleton(Position + new Vector2(0f, 2f), facing, ArrowTypes.Bolt, special: true));
			break;
		case "Jester":
			base.Level.Add(new Skeleton(Position + new Vector2(0f, 2f), facing, ArrowTypes.Normal, special: true, wings: false, mimic: false, jester: true));
			break;
		case "BossSkeleton":
			base.Level.Add(new Skeleton(Position + new Vector2(0f, 2f), facing, ArrowTypes.Normal, false, wings: false, mimic: false, jester: false, boss: true));
			break;
		case "BossWingSkeleton":
			base.Level.Add(new Skeleton(Position + new Vector2(0f, 2f), facing, ArrowTypes.Normal, false, wings: true, mimic: false, jester: false, boss: true));
			break;
		case "WingSkeleton":
			base.Level.Add(new Skeleton(Position + new Vector2(0f, 2f), facing, ArrowTypes.Normal, false, wings: true));
			break;
		case "WingSkeletonS":
			base.Level.Add(new Skeleton(Position + new Vector2(0f, 2f), facing, ArrowTypes.Normal, special: true, wings: true));
			break;
		case "TriggerSkeleton":
			base.Level.Add(new Skeleton(Position + new Vector2(0f, 2f), facing, ArrowTypes.Trigger));
			break;
		case "TriggerSkeletonS":
			base.Level.Add(new Skeleton(Position + new Vector2(0f, 2f), facing, ArrowTypes.Trigger, special: true));
			break;
		case "PrismSkeleton":
			base.Level.Add(new Skeleton(Position + new Vector2(0f, 2f), facing, ArrowTypes.Prism));
			break;
		case "PrismSkeletonS":
			base.Level.Add(new Skeleton(Position + new Vector2(0f, 2f), facing, ArrowTypes.Prism, special: true));
			break;
		default:
			// Any name without a case throws, after the name has already been dequeued.
			throw new Exception("Unknown enemy type: " + enemy);
		}
		addCounter.Set(2);
		// More names keep the spawn animation looping; an empty queue returns to idle and, if
		// autoDisappear is set, closes the portal.
		if (toSpawn.Count > 0)
		{
			sprite.Play(1, restart: true);
		}
		else
		{
			sprite.Play(0, restart: false);
			if (autoDisappear)
			{
				Disappear();
			}
		}
		Sounds.sfx_portalSpawn.Play(X);
		base.Level.ParticlesFG.Emit(Particles.EnPortalSpawn, 16, Position, new Vector2(6f, 8f));
		spawnWiggler.Start();
	}

	private bool Disappear()
	{
		// Returns false if already hidden, so a second call neither replays the sound nor restarts
		// the tween.
		if (!appeared)
		{
			return false;
		}
		appeared = false;
		Remove<Tween>();
		Sounds.sfx_portalDisappear.Play(X);
		Tween obj = Tween.Create(Tween.TweenMode.Oneshot, Ease.BackIn, 40, start: true);
		obj.OnUpdate = delegate(Tween t)
		{
			sprite.Scale = Vector2.One * (1f - t.Eased);
			LightAlpha = 1f - t.Eased;
		};
		Add(obj);
		return true;
	}

	public void ForceCancel()
	{
		// Emptying the queue first makes any spawn frame still to come do nothing.
		toSpawn.Clear();
		Disappear();
	}

	public bool ForceDisappear()
	{
		// Refuses when the portal is set to auto-close, and returns false without closing it.
		if (autoDisappear)
		{
			return false;
		}
		return Disappear();
	}
}
