/*
 * Renders the 320×240 workshop preview image for a tower. The constructor and NextLevel each build
 * a preview session over one shared SubmitPreviewLevelSystem, run the XML loader to completion on
 * the spot, begin the level without orb logic, and step it 20 updates before rendering.
 * HandleGraphicsReset draws the level into the render target, overlays the tower's block texture
 * and icon at PreviewTileAt, and wraps the result as Preview. HandleGraphicsDispose recreates the
 * render target first, and SavePreviewPng writes a 3× enlarged PNG of it.
 */
using System.IO;
using Monocle;
using TowerFall;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerFall.Editor
{
    public class WorkshopSubmissionPreviewBuilder
    {
        public Subtexture Preview;
        private Tower tower;
        private RenderTarget2D texture;
        private SubmitPreviewLevelSystem system;
        private TowerFall.Level level;

        public WorkshopSubmissionPreviewBuilder(Tower tower)
        {
            this.tower = tower;
            // The saved PreviewLevel picks which level the preview starts on.
            system = new SubmitPreviewLevelSystem(tower, tower.Workshop.PreviewLevel);
            MatchSettings settings = new MatchSettings(system, Modes.EditorPreview, MatchSettings.MatchLengths.Standard);
            settings.Variants = tower.Variants;
            Session session = new Session(settings);

            var loader = new LevelLoaderXML(session);
            // With StartLevelOnFinish off, the loader leaves the level unstarted so it can be
            // begun and stepped here.
            loader.StartLevelOnFinish = false;
            while (!loader.Finished)
                loader.Update();
            loader.Level.Begin();
            loader.Level.OrbLogic = null;

            // Twenty updates let the freshly begun level settle before it is rendered.
            for (int i = 0; i < 20; i++)
                loader.Level.Update();

            level = loader.Level;

            // This creates the render target and renders the first preview; texture is null until
            // this runs.
            this.HandleGraphicsDispose();
        }

        public void NextLevel()
        {
            MatchSettings settings = new MatchSettings(system, Modes.EditorPreview, MatchSettings.MatchLengths.Standard);
            settings.Variants = tower.Variants;
            Session session = new Session(settings);

            var loader = new LevelLoaderXML(session);
            loader.StartLevelOnFinish = false;
            while (!loader.Finished)
                loader.Update();
            loader.Level.Begin();
            loader.Level.OrbLogic = null;

            for (int i = 0; i < 20; i++)
                loader.Level.Update();

            level = loader.Level;
            HandleGraphicsReset();
            // The system's current level index is copied back so the saved preview level matches
            // what is now shown.
            tower.Workshop.PreviewLevel = system.PreviewLevel;
        }

        public void HandleGraphicsReset()
        {
            // The lighting layer is updated right before CoreRender draws the level into the
            // render target.
            level.LightingLayer.Update();
            level.CoreRender(texture);
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
            Draw.OutlineTextureCentered(MapButton.GetBlockTexture(system.Theme.TowerType), this.tower.Workshop.PreviewTileAt, Color.White, Vector2.One * (float)tower.Workshop.PreviewTileScale);
            Draw.TextureCentered(system.Theme.Icon, this.tower.Workshop.PreviewTileAt, Color.White, (float)this.tower.Workshop.PreviewTileScale, 0);
            Draw.SpriteBatch.End();
            // Unbinding the render target sends later drawing back to the screen and leaves
            // texture readable as a source.
            Engine.Instance.GraphicsDevice.SetRenderTarget(null);

            Monocle.Texture tex = new Monocle.Texture(texture);
            // Preview is replaced on every call, so holders of the old Subtexture keep the
            // previous wrapper.
            Preview = new Subtexture(tex);
        }


        public void HandleGraphicsDispose()
        {
            if (texture != null)
                texture.Dispose();
            // The 320×240 size matches the preview widget's coordinates and the loops in
            // SavePreviewPng.
            texture = new RenderTarget2D(Engine.Instance.GraphicsDevice, 320, 240);
            HandleGraphicsReset();
        }

        public void Dispose()
        {
            texture.Dispose();
            system.Dispose();
        }

        public void SavePreviewPng(string filename)
        {
            Texture2D tex = new Texture2D(Engine.Instance.GraphicsDevice, 960, 720);

            Color[] data = new Color[tex.Width * tex.Height];
            // The source buffer is sized GameWidth×GameHeight and indexed with GameWidth as its
            // row stride, so it relies on those matching the 320×240 target.
            Color[] dataS = new Color[TFGame.GameWidth * TFGame.GameHeight];
            texture.GetData<Color>(dataS);
            for (int y = 0; y < 240; y++)
            {
                for (int x = 0; x < 320; x++)
                {
                    // Each source pixel (x, y) fills a 3×3 block starting at (3x, 3y). For
                    // example, (1, 0) fills indices 3–5 in output rows 0, 1 and 2.
                    int i0 = x * 3 + y * 3 * tex.Width;
                    int i1 = x * 3 + (y * 3 + 1) * tex.Width;
                    int i2 = x * 3 + (y * 3 + 2) * tex.Width;
                    data[i0] = data[i0 + 1] = data[i0 + 2] =
                        data[i1] = data[i1 + 1] = data[i1 + 2] =
                        data[i2] = data[i2 + 1] = data[i2 + 2] = dataS[x + y * TFGame.GameWidth];
                }
            }
            tex.SetData<Color>(data);

            // FileMode.Create makes a new file or overwrites an existing one.
            FileStream fs = new FileStream(filename, FileMode.Create);
            tex.SaveAsPng(fs, tex.Width, tex.Height);
            fs.Close();

            tex.Dispose();
        }
    }
}
