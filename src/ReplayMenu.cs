/*
 * Lists replay folders and .rpl files under a Replays directory and lets the player move through
 * them with menu input. LoadDirectory rebuilds the entry list, with folders first, and resets the
 * selection and the scroll position. Each entry holds a closure that opens its folder through
 * LoadDirectory or passes its file path to LoadReplay. Update moves the selection and the visible
 * window. Back climbs one folder level, or at the root sets the main menu's state to Main. Render
 * draws the current path as a header and at most SCREEN_MAX entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Monocle;
using Microsoft.Xna.Framework;

namespace TowerFall
{
    public class ReplayMenu : Entity
    {
        /// <summary>
        /// This is a relative path, so the Directory calls resolve it against the process's current
        /// working directory.
        /// </summary>
        private const string ROOT = "Replays";
        private const int SCREEN_MAX = 20; 
        private static readonly Color SelectedColor = Color.Yellow;
        private static readonly Color NotSelectedColor = Color.Gray;
        
        private string currentDirectory;
        private string currentDraw;

        private int scrollIndex;
        private int selection;

        private List<MenuEntry> entries;

        public ReplayMenu()
            : base(new Vector2(40f, 60f), 0)
        {
            LoadDirectory(ROOT);
        }

        public void LoadDirectory(string dir)
        {
            this.currentDirectory = dir;
            // The header is a backslash followed by the upper-cased path. For example,
            // "Replays\Old" shows as "\REPLAYS\OLD".
            currentDraw = '\\' + currentDirectory.ToUpper();

            
            scrollIndex = 0;
            selection = 0;

            entries = new List<MenuEntry>();

            // Folders are added before files so they appear at the top. Only the top level is
            // searched and only *.rpl files are kept, in the order the file system returns them.
            foreach (string dirs in Directory.EnumerateDirectories(currentDirectory, "*", SearchOption.TopDirectoryOnly))
                entries.Add(new MenuEntry(this, dirs));
            foreach (string files in Directory.EnumerateFiles(currentDirectory, "*.rpl", SearchOption.TopDirectoryOnly))
                entries.Add(new MenuEntry(this, files));
        }

        public void BackDirectory()
        {
            // The last backslash and everything after it are cut off. For example, "Replays\Old"
            // becomes "Replays", which is then loaded fresh.
            string previous = currentDirectory.Substring(0, currentDirectory.LastIndexOf("\\"));
            LoadDirectory(previous);
        }

        public void LoadReplay(string path)
        {
        }

        public override void Update()
        {
            base.Update();

            if (MenuInput.Up)
            {
                // The selection stops at the first entry.
                selection = Math.Max(selection - 1, 0);

                // SCREEN_MAX - 17 is 3, so the window scrolls up when the selection falls inside
                // the top three rows. For example, with scrollIndex 5, moving to selection 7 (less
                // than 8) changes scrollIndex to 4.
                if (scrollIndex > 0 && selection < scrollIndex + SCREEN_MAX - 17)
                    scrollIndex--;
            }
            else if (MenuInput.Down)
            {
                // The selection stops at the last entry. With an empty list this gives -1, which
                // the bounds check on Confirm handles.
                selection = Math.Min(selection + 1, entries.Count - 1);

                // The window scrolls down once the selection passes scrollIndex + 16, but only
                // while entries remain below it. With 30 entries, scrolling stops at scrollIndex
                // 10.
                if (scrollIndex < entries.Count - SCREEN_MAX && selection > scrollIndex + SCREEN_MAX - 4)
                    scrollIndex++;
            }
            else if (MenuInput.Confirm || MenuInput.Start)
            {
                // The bounds check also covers a selection of -1 in an empty folder.
                if (selection >= 0 && selection < entries.Count)
                    entries[selection].OnSelect();
            }
            else if (MenuInput.Back)
            {
                // This is an exact string comparison, so only the unchanged root path counts as
                // the top level.
                if (currentDirectory == ROOT)
                {
                    Sounds.ui_clickBack.Play(160f);
                    ((MainMenu)Scene).State = MainMenu.MenuState.Main;
                }
                else
                    BackDirectory();
            }
        }

        public override void Render()
        {
            base.Render();

            // The header is drawn at twice the size, 20 pixels left and 15 pixels above the menu
            // origin, and centred vertically on that point.
            Draw.TextJustify(TFGame.Font, currentDraw, Position + new Vector2(-20f, -15f), Color.White, 2f, new Vector2(0, 0.5f));

            // The loop stops at the end of the list or at the bottom of the window, whichever
            // comes first. Rows are numbered from the top of the window.
            for (int i = scrollIndex; i < entries.Count && i < scrollIndex + SCREEN_MAX; i++)
            {
                entries[i].Render(Position, i - scrollIndex, selection == i);
            }
        }

        private struct MenuEntry
        {
            public string Path;

            public string DrawName;

            public Action OnSelect;

            public MenuEntry(ReplayMenu menu, string path)
            {
                this.Path = path;
                if (Directory.Exists(path))
                {
                    // Inside the struct, Path means this field, which is why System.IO.Path is
                    // written out in full below. The label runs from the first "Replays" in the
                    // path to the end, upper-cased and with a trailing backslash.
                    this.DrawName = Path.Substring(Path.IndexOf(ROOT)).ToUpper() + "\\";
                    // Lambdas in a struct constructor can't capture this, so they capture the menu
                    // and path parameters instead.
                    this.OnSelect = () =>
                    {
                        menu.LoadDirectory(path);
                    };
                }
                else if (File.Exists(path))
                {
                    this.DrawName = System.IO.Path.GetFileName(path).ToUpper();
                    this.OnSelect = () =>
                    {
                        menu.LoadReplay(path);
                    };
                }
                else throw new Exception("Filetype error");
            }

            public void Render(Vector2 position, int yIndex, bool selected)
            {
                Color color = selected ? SelectedColor : NotSelectedColor;
                // Rows are 8 pixels apart and each is centred vertically on its row position.
                Draw.TextJustify(TFGame.Font, DrawName, position + new Vector2(0f, 8 * yIndex), color, new Vector2(0, 0.5f));
            }
        }
    }
}
