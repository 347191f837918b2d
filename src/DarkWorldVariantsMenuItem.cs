/*
 * Base class for entries of the variants menu. Each entry slides from TweenFrom to TweenTo over 20
 * frames when it is created, and back from its current Position on TweenOut. It keeps four
 * neighbour links that the menu follows on directional input, and tracks selection together with
 * the menu's Selection field.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public abstract class DarkWorldVariantsMenuItem : CompositeComponent
    {
        public DarkWorldVariantsSelect Menu { get; private set; }
        
        public Vector2 Position;
        public bool Selected { get; private set; }
        
        public DarkWorldVariantsMenuItem RightItem;
        /// <summary>
        /// Neighbour links, null where no move is allowed; the menu wires them up after creating
        /// the items.
        /// </summary>
        public DarkWorldVariantsMenuItem LeftItem;
        public DarkWorldVariantsMenuItem UpItem;
        public DarkWorldVariantsMenuItem DownItem;
        
        public Vector2 TweenFrom;
        public Vector2 TweenTo;
        
        public DarkWorldVariantsMenuItem(DarkWorldVariantsSelect menu, Vector2 tweenFrom, Vector2 tweenTo) : base(true, true)
        {
            Menu = menu;
            TweenFrom = tweenFrom;
            TweenTo = tweenTo;
            // Starts at tweenFrom so nothing jumps before the first tween update.
            Position = tweenFrom;
            
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, start: true);
            tween.OnUpdate = delegate(Tween t) {
                Position = Vector2.Lerp(tweenFrom, tweenTo, t.Eased);
            };
            Add(tween);
        }
        
        public virtual void Select()
        {
            Selected = true;
            // Keeps a single item selected: the previous selection is deselected unless it is this
            // item.
            if (Menu.Selection != this && Menu.Selection != null)
                Menu.Selection.OnDeselect();
            Menu.Selection = this;
        }
        
        public virtual void OnDeselect()
        {
            // Menu.Selection still points here afterward; only Select moves it.
            Selected = false;
        }
        
        public virtual void TweenOut()
        {
            Tween tween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeOut, 20, start: true);
            // The current position is captured so the outro starts from wherever the item is, even
            // in the middle of the intro.
            Vector2 start = Position;
            tween.OnUpdate = delegate(Tween t) {
                Position = Vector2.Lerp(start, TweenFrom, t.Eased);
            };
            Add(tween);
        }
        
        public abstract void Confirm();
    }
}
