/*
 * Builds and runs the workshop submission screen. Begin places every widget. Load then reads a
 * tower file, makes sure it has workshop data, builds a fresh preview builder and enables each
 * widget with the tower's current values. Load uses the widget fields set in Begin, so it must run
 * after Begin. Submit turns off collision on every EditorUI-tagged entity and creates a Submitter,
 * which Update advances each frame. The preview builder belongs to this scene: it is disposed when
 * Load replaces it and when the scene ends, and it is refreshed on graphics reset or dispose.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections.Generic;

namespace TowerFall.Editor
{
    public class EditorSubmit : EditorBase
    {
        /// <summary>
        /// Null until Submit creates it. Once set, Update advances it every frame, and nothing in
        /// this class clears it again.
        /// </summary>
        public Submitter Submitter;

        /// <summary>
        /// Null until Load runs. The title and description callbacks write straight into its
        /// Workshop data.
        /// </summary>
        public Tower Tower { get; private set; }
        /// <summary>
        /// Builds the preview image shown by the preview widget. Load disposes the old builder
        /// before replacing it, and End disposes the current one.
        /// </summary>
        public WorkshopSubmissionPreviewBuilder Preview { get; private set; }

        /// <summary>
        /// The widget that displays the image, not the Preview builder property above.
        /// </summary>
        SubmitPreview preview;
        SubmitIconScaleButton scale;
        SubmitLevelSelectButton levelSelect;
        SubmitTextBox title;
        SubmitTextBox description;
        SubmitConfirm confirm;
        SubmitToS tos;
        SubmitTagsBG tagBox;

        /// <summary>
        /// The SubmitTag entities RefreshTags last added, kept so the next refresh can remove them
        /// from the scene.
        /// </summary>
        List<SubmitTag> tags;

        SubmitVisibility vPublic;
        SubmitVisibility vPrivate;
        SubmitVisibility vFriends;

        public EditorSubmit()
        {
            SetLayer(0, new Monocle.Layer());
            tags = new List<SubmitTag>();
        }

        public override void Begin()
        {
            base.Begin();

            /* Top Bar */
            Add(new SubmitBack(new Vector2(60f, 30f)));
            Add(new SubmitLoad(new Vector2(480f, 50f)));

            /* Left side */
            Add(title = new SubmitTextBox(new Vector2(300f, 120f), "Title:", "", 440, 128, 1, (string s) =>
            {
                // Every edit is stored at once in the tower's workshop data, so no separate save
                // step is needed for the title.
                Tower.Workshop.Title = s;
            }));
            // Its Width is the wrap width RefreshTags uses when laying out tag rows.
            Add(tagBox = new SubmitTagsBG(new Vector2(300f, 170f), 460, 174));
            Add(preview = new SubmitPreview(new Vector2(720f, 200f)));
            Add(description = new SubmitTextBox(new Vector2(480f, 400f), "Description:", "", 800, 8000, 8, (string s) =>
            {
                Tower.Workshop.Description = s;
            }));

            /* Right side */
            Add(scale = new SubmitIconScaleButton(new Vector2(905, 115f)));
            Add(levelSelect = new SubmitLevelSelectButton(new Vector2(905, 160f)));

            // Each visibility button is bound to exactly one visibility value.
            Add(vPublic = new SubmitVisibility(new Vector2(300f, 610f), WorkshopSubmissionData.Visibilities.Public));
            Add(vFriends = new SubmitVisibility(new Vector2(480f, 610f), WorkshopSubmissionData.Visibilities.FriendsOnly));
            Add(vPrivate = new SubmitVisibility(new Vector2(660f, 610f), WorkshopSubmissionData.Visibilities.Private));

            /* Bottom Bar */
            Add(confirm = new SubmitConfirm(new Vector2(320f, 680f)));
            Add(tos = new SubmitToS(new Vector2(640f, 680f)));
        }

        public override void Update()
        {
            base.Update();
            if (Submitter != null)
                Submitter.Update();
        }

        public void Load(string filename)
        {
            // Replaces any tower loaded before. The filename is kept on the tower as its last
            // saved path.
            Tower = new Tower(Calc.LoadXML(filename));
            Tower.LastSavedFilename = filename;

            // A tower without workshop data gets a fresh one here, so the Title, Description and
            // preview settings read below are never on a null object.
            if (Tower.Workshop == null)
                Tower.Workshop = new WorkshopSubmissionData(Tower);

            // The old builder is disposed before a new one is built for the new tower.
            if (Preview != null)
                Preview.Dispose();
            Preview = new WorkshopSubmissionPreviewBuilder(Tower);

            // Enabling happens only after Tower and Preview are set, because the text boxes are
            // seeded from the workshop data and the preview widget from the builder's image.
            preview.Enable(Preview.Preview);
            scale.Enable();
            levelSelect.Enable();
            title.Enable(Tower.Workshop.Title);
            description.Enable(Tower.Workshop.Description);
            confirm.Enable();
            tagBox.Enable();

            vPublic.Enable();
            vFriends.Enable();
            vPrivate.Enable();

            tos.Enable();

            // Runs last, because it reads tags from the tower just loaded.
            RefreshTags();
        }

        /// <summary>
        /// Submit calls this. ReactivateAll below sets Collidable back to true on the same tagged
        /// entities.
        /// </summary>
        public void DeactivateAll()
        {
            foreach (Entity entity in this[GameTags.EditorUI])
                entity.Collidable = false;
        }

        public void ReactivateAll()
        {
            foreach (Entity entity in this[GameTags.EditorUI])
                entity.Collidable = true;
        }

        void RefreshTags()
        {
            // Old tags are taken out of the scene before the list is cleared, so repeated loads do
            // not pile up stale tags.
            foreach (SubmitTag tag in tags)
                tag.RemoveSelf();
            tags.Clear();

            // One SubmitTag entity is made for each string the tower reports.
            List<string> tagStrings = Tower.GetTags();
            foreach (string tagString in tagStrings)
            {
                SubmitTag tag = new SubmitTag(tagString);
                tags.Add(tag);
                Add(tag);
            }

            // Greedy row wrapping. Each tag joins the current row unless that would push the row
            // past the box width; otherwise it starts a new row. Example with width 460 and tag
            // sizes 200, 200, 100: 200 and then 400 fit, but 500 does not, so the 100-wide tag
            // opens row two. A tag wider than the box ends up alone on its row.
            List<List<SubmitTag>> lines = new List<List<SubmitTag>>();
            float maxWidth = tagBox.Width;

            lines.Add(new List<SubmitTag>());
            List<SubmitTag> curLine = lines[0];
            float curWidth = 0.0f;

            foreach (SubmitTag tag in tags)
            {
                if (curWidth + tag.Size > maxWidth)
                {
                    curLine = new List<SubmitTag>();
                    lines.Add(curLine);
                    curWidth = tag.Size;
                    curLine.Add(tag);
                }
                else
                {
                    curLine.Add(tag);
                    curWidth += tag.Size;
                }
            }

            // Rows start 18 units below the box position and step down 34 units each.
            Vector2 curPosition = tagBox.Position + Vector2.UnitY * 18;
            for (int i = 0; i < lines.Count; i++)
            {
                curLine = lines[i];

                // X is reset to the box's left edge, so the box position is treated as its
                // horizontal centre. Each tag is placed at its own centre: add half its size,
                // place it, then add the other half. Example: left edge 70, sizes 40 and 60 give
                // centres 90 and 140.
                curPosition.X = tagBox.X - tagBox.Width / 2;
                foreach (SubmitTag tag in curLine)
                {
                    curPosition.X += tag.Size / 2;
                    tag.Position = curPosition;
                    curPosition.X += tag.Size / 2;
                }

                curPosition.Y += 34;
            }
        }

        public void Submit()
        {
            // The UI is disabled before the Submitter exists, so the screen's widgets stop taking
            // clicks while it runs.
            DeactivateAll();
            Submitter = new Submitter(this);
        }

        public void Exit()
        {
            Engine.Instance.Scene = new MainMenu(MainMenu.MenuState.Workshop);
        }

        public override void End()
        {
            // Releases the preview builder along with the scene.
            base.End();
            if (Preview != null)
                Preview.Dispose();
        }

        public override void HandleGraphicsReset()
        {
            base.HandleGraphicsReset();
            // Preview is null before the first Load, so a reset then does nothing.
            if (Preview != null)
            {
                Preview.HandleGraphicsReset();
                // The widget is given the builder's image again after the reset, so it shows
                // whatever image the builder now holds.
                preview.Enable(Preview.Preview);
            }
        }

        public override void HandleGraphicsDispose()
        {
            base.HandleGraphicsDispose();
            if (Preview != null)
            {
                Preview.HandleGraphicsDispose();
                // Same re-binding as in HandleGraphicsReset, this time after the builder handles
                // the dispose.
                preview.Enable(Preview.Preview);
            }
        }
    }
}
