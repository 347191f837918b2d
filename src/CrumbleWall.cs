/*
 * A fixed 20x20 wall that breaks when a player or corpse comes within 2 pixels of it, when an
 * arrow sticks in it, or when an explosion pushes it. Destroy starts a 30-tick shake while the
 * crack lines fade, and FinishBreak then spawns chunks, frees arrows and removes the wall.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using System.Xml;

namespace TowerFall
{
    public class CrumbleWall : Solid
    {
        private Image image;
        private Image lines;
        private bool destroyed;
        private Collider crumbleCheck;
        private bool shaking;

        public CrumbleWall(Vector2 position)
            : base(position, 20, 20, false)
        {
            Tag(GameTags.ExplosionCollider);
            // The offsets are the midpoints of the four sides of the 20x20 box, taken before any
            // wrap collider replaces it.
            ExplosionCheckOffsets = new Vector2[]{
                Collider.CenterLeft,
                Collider.CenterRight,
                Collider.TopCenter,
                Collider.BottomCenter,
            };

            if (Y > 240 - Height || Y < 0 || X < 0 || X > 320 - Width)
            {
                ScreenWrap = true;
                Collider = new WrapHitbox(20, 20, 0, 0);
            }
            // This box is 2 pixels larger on every side, so touching the wall from any direction
            // counts.
            crumbleCheck = new WrapHitbox(24, 24, -2, -2);
            image = new Image(TFGame.Atlas["crumbleWall"]);
            Add(image);
            lines = new Image(TFGame.Atlas["crumbleWallLines"]);
            Add(lines);
        }

        public CrumbleWall(XmlElement xml)
            : this(Calc.Position(xml))
        {
        }
        
        public override void Update()
        {
            base.Update();
            if (shaking)
                image.Position = lines.Position = new Vector2(Calc.Choose(Calc.Random, -1, 1), Calc.Choose(Calc.Random, -1, 1));
            if (!destroyed)
            {
	            // The real collider is swapped out only for these checks and must be restored
	            // afterward, or the wall would block movement with the larger box.
	            Collider temp = Collider;
	            Collider = crumbleCheck;
	            if (CollideCheck(GameTags.Player) || CollideCheck(GameTags.Corpse))
	            {
		            Destroy();
	            }
	            Collider = temp;
            }
            if (!destroyed)
            {
                foreach (Arrow arrow in Level[GameTags.Arrow])
                {
                    if (arrow.StuckTo == this)
                    {
                        Destroy();
                        break;
                    }
                }
            }
        }

        public override void OnExplodePush(Explosion explosion, Vector2 normal)
        {
            Destroy();
        }

        public void Destroy()
        {
            // The flag makes repeat calls from touches, arrows or explosions harmless; only the
            // first call starts the break.
            if (!destroyed)
            {
                destroyed = true;
                shaking = true;
                Alarm.Set(this, 30, FinishBreak);
                Sounds.env_cataclysmBlockShake.Play(X, 1f);
                // The crack lines fade from full to transparent over 20 ticks, before the 30-tick
                // break finishes.
                Tween tween = Tween.Create(Tween.TweenMode.Oneshot, null, 20, true);
                tween.OnUpdate = (Tween t) =>
                {
	                lines.Color = Color.White * (1 - t.Eased);
                };
                Add(tween);
            }
        }

        private void FinishBreak()
        {
            CrumbleWallChunk.CreateChunks(Level, this);
            Sounds.env_cataclysmBlockBreak.Play(X, 1f);
            ReleaseArrows();
            RemoveSelf();
        }
    }
}
