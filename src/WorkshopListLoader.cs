/*
 * Gathers workshop towers. The constructor scans the workshop directory for .tower files, wraps
 * each as a CustomMapButton and slides a spinning icon in from below. On the first Update it adds
 * the buttons to the map once, or shows a no-levels notice if none loaded. It then slides the icon
 * back out and removes itself.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Monocle;

namespace TowerFall
{
    public class WorkshopListLoader : Entity
    {

        private MapScene map;
        private Task task;
        private List<MapButton> buttons;

        float spin;
        Tween spinTween;
        float tweenStart;
        float tweenEnd;

        bool finished;
        Tween introTween;

        public WorkshopListLoader(MapScene map) : base(0)
        {
            this.map = map;
            Depth = -100000;
            Visible = false;
            buttons = new List<MapButton>();

            // spinTween eases spin from tweenStart to tweenEnd, and Turn restarts it every 20
            // frames, giving a 0.7853982-radian step with a BackOut overshoot.
            spinTween = Tween.Create(Tween.TweenMode.Persist, Ease.BackOut, 18);
			spinTween.OnUpdate = delegate(Tween t)
			{
				spin = MathHelper.Lerp(tweenStart, tweenEnd, t.Eased);
			};
            Add(spinTween);

            Turn();
            Alarm.Set(this, 20, Turn, Alarm.AlarmMode.Looping);

            Vector2 start, end;
            Position = start = new Vector2(15f, 280f);
            end = new Vector2(25f, 215f);
			introTween = Tween.Create(Tween.TweenMode.Persist, Ease.CubeOut, 4, true);
			introTween.OnUpdate = delegate(Tween t)
			{
				Position = Vector2.Lerp(start, end, t.Eased);
			};
			Add(introTween);
			
            
            // Load runs synchronously here, so buttons is complete before the first Update.
            Load();
            
        }

        public override void Update()
        {
            base.Update();
            // finished guards the hand-off, so buttons are added to the map only once.
            if (!finished)
            {
                finished = true;
                if (buttons.Count > 0)
                {
                    foreach (var button in buttons)
                    {
                        map.Buttons.Add(button);
                        map.Add(button);
                    }
                    map.LinkButtonsList();
                    // Selection starts from the first button in map.Buttons, after the list is
                    // linked.
                    map.InitButtons(map.Buttons[0]);
                    map.ScrollToButton(map.Selection);
                }
                else
                {
                    map.Selection = null;
                    map.Add<WorkshopNoLevels>(new WorkshopNoLevels());
                    map.ScrollToPosition(MapScene.RandomPosition);
                }
                
                Vector2 start, end;
				introTween.Stop();
				start = Position;
				end = new Vector2(15f, 280f);
				var finishTween = Tween.Create(Tween.TweenMode.Oneshot, Ease.CubeIn, 10, true);
				finishTween.OnUpdate = delegate(Tween t)
				{
					Position = Vector2.Lerp(start, end, t.Eased);
				};
				finishTween.OnComplete = delegate(Tween t)
				{
					RemoveSelf();
				};
				Add(finishTween);

            }
            
            spin += 0.19634955f * Engine.TimeMult;
        }

        public override void Render()
        {
            base.Render();
            Draw.OutlineTextureCentered(TFGame.MenuAtlas["workshopButton"], Position, spin);
        }

        private void Turn()
        {
            // Wraps spin into 0..6.2831855 radians, so repeated turns keep it bounded.
            spin = (spin + 6.2831855f) % 6.2831855f;
            tweenStart = spin;
            tweenEnd = spin + 0.7853982f;
            spinTween.Start();
        }

        private void Load()
        {
			int num = 0;
            foreach (string file in System.IO.Directory.EnumerateFiles(TowerFall.Editor.EditorBase.WorkshopDirectory, "*.tower"))
			{
                try
                {
	                // A file whose construction throws is skipped and counted in num, so one bad
	                // tower does not stop the rest from loading.
	                CustomMapButton button = new CustomMapButton(file);
	                buttons.Add(button);
				}
                catch
				{
					num++;
					continue;
				}
			}
        }
    }
}
