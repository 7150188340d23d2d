/*
 * Lays out and draws a list of text items inside a screen box, with an optional title, framed
 * background and per-item colors. UpdateScreenPos places the box from its alignment, size and
 * offset. Each item's position and size follow from its index and measured text, and are
 * recomputed when the box moves or an item is removed. Mouse hits choose the selection, which is
 * drawn in SelectedColor and plays a click when it changes. Edit turns single key presses into
 * text, and MenuSelectItem cycles through value/text option pairs.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace BrikWars
{
    public class Menu
    {
        #region Background textures
        Texture2D backgroundTex;
        Texture2D frameTR;
        Texture2D frameTC;
        Texture2D frameTL;
        Texture2D frameMR;
        Texture2D frameML;
        Texture2D frameBL;
        Texture2D frameBC;
        Texture2D frameBR;

        /// <summary>
        /// Also needs BackgroundColor to have been set, because the fill and shadow use the texture
        /// built there.
        /// </summary>
        public bool DrawBackground;
        #endregion
        #region Private members
        Game BWGame;
        GraphicsDevice Device;
        SoundEffect click;
        SpriteFont Font;
        int Width;
        int Height;
        MenuLocationX alignX;
        MenuLocationY alignY;
        int YOffset;
        Rectangle Box;
        SpriteBatch batch;
        Color bgColor = Color.TransparentWhite;
        #endregion
        #region Public members
        /// <summary>
        /// -1 means nothing is selected.
        /// </summary>
        public int SelectedItem = -1;
        public Color EnabledColor = Color.Black;
        public Color DisabledColor = Color.Gray;
        public Color SelectedColor = Color.Red;
        public string Title = "";
        /// <summary>
        /// Write-only; every set rebuilds the 1x1 background texture. It must be set before Draw
        /// whenever DrawBackground is on or a title is shown, since both use that texture.
        /// </summary>
        public Color BackgroundColor
        {
            set
            {
                this.bgColor = value;
                UpdateBackground();
            }
        }
        #endregion

        List<MenuItem> Items = new List<MenuItem>();

        public Menu(Game game, SpriteFont font, MenuLocationX X, MenuLocationY Y, int width, int height, int Yoffset)
        {
            this.BWGame = game;
            this.Device = game.GraphicsDevice;
            batch = new SpriteBatch(Device);
            click = game.Content.Load<SoundEffect>("Audio/Click");
            this.Font = font;
            this.alignX = X;
            this.alignY = Y;
            this.YOffset = Yoffset;
            this.Width = width;
            this.Height = height;
            this.frameTR = game.Content.Load<Texture2D>("Textures/frame_tr");
            this.frameTC = game.Content.Load<Texture2D>("Textures/frame_tc");
            this.frameTL = game.Content.Load<Texture2D>("Textures/frame_tl");
            this.frameML = game.Content.Load<Texture2D>("Textures/frame_ml");
            this.frameMR = game.Content.Load<Texture2D>("Textures/frame_mr");
            this.frameBL = game.Content.Load<Texture2D>("Textures/frame_bl");
            this.frameBC = game.Content.Load<Texture2D>("Textures/frame_bc");
            this.frameBR = game.Content.Load<Texture2D>("Textures/frame_br");
            UpdateScreenPos();
        }

        /// <summary>
        /// A width or height of -1 means the full viewport size. For example, with an 800-wide
        /// viewport, width 300 and Middle alignment, boxX is (800 - 300) / 2 = 250. YOffset is
        /// added after alignment, and every item is laid out again against the new box.
        /// </summary>
        public void UpdateScreenPos()
        {
            int width;
            int height;
            if (this.Width == -1)
            {
                width = this.BWGame.GraphicsDevice.Viewport.Width;
            }
            else
            {
                width = this.Width;
            }

            if (this.Height == -1)
            {
                height = this.BWGame.GraphicsDevice.Viewport.Height;
            }
            else
            {
                height = this.Height;
            }

            int boxX = 0;
            switch (this.alignX)
            {
                case MenuLocationX.Left:
                    boxX = 0;
                    break;

                case MenuLocationX.Middle:
                    boxX = (this.BWGame.GraphicsDevice.Viewport.Width - width) / 2;
                    break;

                case MenuLocationX.Right:
                    boxX = this.BWGame.GraphicsDevice.Viewport.Width - width;
                    break;
            }

            int boxY = 0;
            switch (this.alignY)
            {
                case MenuLocationY.Top:
                    boxY = 0;
                    break;

                case MenuLocationY.Middle:
                    boxY = (this.BWGame.GraphicsDevice.Viewport.Height - height) / 2;
                    break;

                case MenuLocationY.Bottom:
                    boxY = this.BWGame.GraphicsDevice.Viewport.Height - height;
                    break;
            }
            boxY += this.YOffset;

            Box = new Rectangle(boxX, boxY, width, height);

            foreach (MenuItem item in Items)
            {
                UpdateScreenCoords(item);
            }
        }
        
        public void Add(string text)
        {
            this.Add(text, true);
        }
        /// <summary>
        /// The color is fixed when the item is added; later, Draw treats an item as disabled only
        /// if its color equals DisabledColor.
        /// </summary>
        public void Add(string text, bool enabled)
        {
            Color itemColor;
            if (enabled)
            {
                itemColor = this.EnabledColor;
            }
            else
            {
                itemColor = this.DisabledColor;
            }

            MenuItem item = new MenuItem(text, itemColor);
            this.Items.Add(item);
            UpdateScreenCoords(item);
        }

        /// <summary>
        /// SelectedItem must be a valid index; at its default of -1 the list indexer throws.
        /// </summary>
        public string SelectedValue()
        {
            return Items[this.SelectedItem].text;
        }

        /// <summary>
        /// The item must already be in Items, because its row comes from IndexOf. Each row is as
        /// tall as the item's own measured text, and a title adds one more row. For example, index
        /// 2 with text 20 pixels high under a title gives Top + 40 + 20 = Top + 60.
        /// </summary>
        private void UpdateScreenCoords(MenuItem item)
        {           
            Vector2 textbox = Font.MeasureString(item.text);
            int sizeX = (int)textbox.X;
            int sizeY = (int)textbox.Y;

            item.posX = Box.Left;
            item.posY = Box.Top + (Items.IndexOf(item) * sizeY) + ((Title.Length>0)?(sizeY):(0));

            item.sizeX = sizeX;
            item.sizeY = sizeY;
        }

        /// <summary>
        /// Builds a one-pixel texture that SpriteBatch stretches over the box, with channels from
        /// bgColor scaled into 0..1 and a fixed alpha of 0.4.
        /// </summary>
        private void UpdateBackground()
        {
            this.backgroundTex = new Texture2D(Device, 1, 1);
            Rgba32[] backgroundC = new Rgba32[1];
            backgroundC[0] = new Rgba32((float)(this.bgColor.B / 256.0),
                (float)(this.bgColor.G / 256.0), 
                (float)(this.bgColor.R / 256.0),
                0.4f);
            this.backgroundTex.SetData<Rgba32>(backgroundC);
        }

        /// <summary>
        /// Does not re-measure the item, so its hit area keeps the old text size until
        /// UpdateScreenPos or Remove lays the items out again.
        /// </summary>
        public void Set(string text, int itemNumber)
        {
            this.Items[itemNumber].text = text;
        }

        public int Count()
        {
            return this.Items.Count;
        }

        #region User Input
        /// <summary>
        /// With a background on, it draws a 2-pixel drop shadow, the fill, and a 4-pixel frame of
        /// corner and edge textures just outside Box.
        /// </summary>
        public void Draw()
        {
            batch.Begin();
            if (this.DrawBackground)
            {
                // Drop shadow
                batch.Draw(this.backgroundTex, 
                    new Rectangle(Box.X + 2, Box.Y + 2, Box.Width, Box.Height), 
                    Color.Gray);

                // fill
                batch.Draw(this.backgroundTex, 
                    Box, 
                    Color.White);

                // corners
                batch.Draw(this.frameTL, 
                    new Rectangle(Box.X - 4, Box.Y - 4, 4, 4), 
                    Color.White);
                batch.Draw(this.frameTC,
                    new Rectangle(Box.X, Box.Y - 4, Box.Width, 4),
                    Color.White);
                batch.Draw(this.frameTR, 
                    new Rectangle(Box.X + Box.Width, Box.Y - 4, 4, 4), 
                    Color.White);

                batch.Draw(this.frameML,
                    new Rectangle(Box.X - 4, Box.Y, 4, Box.Height),
                    Color.White);
                batch.Draw(this.frameMR,
                    new Rectangle(Box.X + Box.Width, Box.Y, 4, Box.Height),
                    Color.White);

                batch.Draw(this.frameBL,
                    new Rectangle(Box.X - 4, Box.Y + Box.Height, 4, 4),
                    Color.White);
                batch.Draw(this.frameBC,
                    new Rectangle(Box.X, Box.Y + Box.Height, Box.Width, 4),
                    Color.White);
                batch.Draw(this.frameBR,
                    new Rectangle(Box.X + Box.Width, Box.Y + Box.Height, 4, 4),
                    Color.White);
            }

            Vector2 pos;
            // The title is drawn twice, 1 pixel apart, to thicken it, and is underlined with a
            // 2-pixel bar as wide as the title text.
            if (this.Title.Length > 0)
            {
                Vector2 titleBox = Font.MeasureString(this.Title);
                Vector2 textPos = new Vector2((int)(Box.Left + (Box.Width - titleBox.X) / 2), Box.Top);
                this.batch.DrawString(this.Font, this.Title, textPos, this.EnabledColor);
                this.batch.DrawString(this.Font, this.Title, new Vector2(textPos.X + 1, textPos.Y), this.EnabledColor);
                batch.Draw(this.backgroundTex,
                        new Rectangle((int)textPos.X, Box.Top + (int)titleBox.Y, (int)titleBox.X, 2),
                        Color.Black);
            }

            foreach (MenuItem item in Items)
            {
                Color toDraw;
                if (Items.IndexOf(item) == SelectedItem)
                {
                    toDraw = this.SelectedColor;
                }
                else
                {
                    toDraw = item.color;
                }
                pos = new Vector2(item.posX, item.posY);

                // The white and gray emboss is drawn only for enabled items and only with fonts
                // whose line spacing is above 20.
                if (item.color != this.DisabledColor
                    && this.Font.LineSpacing > 20)
                {
                    batch.DrawString(this.Font, item.text, 
                        pos - new Vector2(1, 1),
                        Color.White);
                    batch.DrawString(this.Font, item.text,
                        pos + new Vector2(1, 1),
                        Color.Gray);
                }

                this.batch.DrawString(this.Font, item.text, 
                    pos,
                    toDraw);
            }
            batch.End();
        }
        /// <summary>
        /// The first item under the mouse becomes the selection and its index is returned; with no
        /// hit, it returns -1 and leaves the selection unchanged.
        /// </summary>
        public int MouseSelect()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                MenuItem item = Items[i];
                if (item.IsMouseOver())
                {
                    this.ChangeSelection(i);
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Tests the whole box, unlike MouseSelect, which tests each item's measured text area.
        /// </summary>
        public bool IsMouseOver()
        {
            MouseState state = Mouse.GetState();
            return this.Box.Contains(state.X, state.Y);
        }

        /// <summary>
        /// The click sound plays only when the selection actually changes.
        /// </summary>
        private void ChangeSelection(int i)
        {
            if (this.SelectedItem != i)
            {
                this.SelectedItem = i;
                click.Play();
            }
        }

        public void ClearSelection()
        {
            SelectedItem = -1;
        }

        /// <summary>
        /// Removes items only; SelectedItem is left as it was.
        /// </summary>
        public void Clear()
        {
            this.Items.Clear();
        }

        public void Remove(int index)
        {
            this.Items.RemoveAt(index);
            foreach (MenuItem item in Items)
            {
                UpdateScreenCoords(item);
            }
        }

        /// <summary>
        /// Acts only when exactly one key is pressed; otherwise the text comes back unchanged. Key
        /// names of length 1 are letters, with Shift choosing upper case; Back deletes the last
        /// character, and Delete clears the text. Names like D7 are the number-row digits, so D7
        /// appends "7"; the single-letter D is handled as a letter before that test is reached. Any
        /// other key is logged and ignored.
        /// </summary>
        public string Edit(string stringVal, Keys[] keys)
        {
            if (keys.Length == 1)
            {
                Keys key = keys[0];
                if (key.ToString().Length == 1)
                {
                    if (Keyboard.GetState().IsKeyDown(Keys.LeftShift)
                        || Keyboard.GetState().IsKeyDown(Keys.RightShift))
                    {
                        stringVal += key.ToString().ToUpper();
                    }
                    else
                    {
                        stringVal += key.ToString().ToLower();
                    }
                }
                else if (key == Keys.Back && stringVal.Length > 0)
                {
                    stringVal = stringVal.Substring(0, stringVal.Length - 1);
                }
                else if (key == Keys.Delete)
                {
                    stringVal = "";
                }
                else if (key == Keys.Space)
                {
                    stringVal += " ";
                }
                else if (key.ToString().StartsWith("D") && key.ToString().Length == 2)
                {
                    stringVal += key.ToString().Substring(1, 1);
                }
                else if (key == Keys.OemPeriod)
                {
                    stringVal += ".";
                }
                else if (key == Keys.OemMinus)
                {
                    if (Keyboard.GetState().IsKeyDown(Keys.LeftShift)
                        || Keyboard.GetState().IsKeyDown(Keys.RightShift))
                    {
                        stringVal += "_";
                    }
                    else
                    {
                        stringVal += "-";
                    }
                }
                else
                {
                    DebugLog.Write("Unknown key input: " + key);
                }
            }
            return stringVal;
        }
        #endregion
    }
    public class MenuItem{
        public int posX, posY, sizeX, sizeY;
        public string text;
        public Color color;

        public MenuItem(string Text, Color Color)
        {
            this.posX = 0;
            this.posY = 0;
            this.text = Text;
            this.color = Color;
        }

        /// <summary>
        /// Strict comparisons, so a pointer exactly on the edge of the item does not count.
        /// </summary>
        public bool IsMouseOver()
        {
            MouseState state = Mouse.GetState();
            if (state.X > posX && state.X < posX + sizeX &&
                state.Y > posY && state.Y < posY + sizeY)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    };

    /// <summary>
    /// Holds a list of options with one current index that ClickNext advances in a cycle.
    /// </summary>
    public class MenuSelectItem
    {
        public string Name;
        List<MenuSelectOption> Options = new List<MenuSelectOption>();

        private int selectedOption;
        public int SelectedOption
        {
            get { return selectedOption; }
        }

        public void Add(string value)
        {
            this.Options.Add(new MenuSelectOption(value));
        }
        public void Add(string value, string text)
        {
            this.Options.Add(new MenuSelectOption(value, text));
        }

        public void Clear()
        {
            this.Options.Clear();
            this.selectedOption = 0;
        }

        /// <summary>
        /// Wraps to the first option after the last one; with no options it returns an empty
        /// string.
        /// </summary>
        public string ClickNext()
        {
            if (this.Options.Count == 0)
            {
                this.selectedOption = 0;
                return "";
            }
            this.selectedOption += 1;
            if (this.selectedOption >= this.Options.Count)
            {
                this.selectedOption = 0;
            }
            return this.CurrentOptionValue();
        }
        public string CurrentOptionText()
        {
            if (this.Options.Count == 0)
            {
                return "";
            }
            return this.Options[this.selectedOption].Text;
        }

        /// <summary>
        /// Needs at least one option; with an empty list the indexer throws.
        /// </summary>
        public string CurrentOptionValue()
        {
            return this.Options[this.selectedOption].Value;
        }

        /// <summary>
        /// Selects the first option whose value matches; if none matches, the current selection
        /// stays as it is.
        /// </summary>
        public void SelectByValue(string value)
        {
            MenuSelectOption toSelect = null;
                toSelect = this.Options.Find(delegate(MenuSelectOption obj)
                    {
                        return obj.Value == value;
                    });
            if (toSelect != null)
            {
                this.selectedOption = this.Options.IndexOf(toSelect);
            }
        }
    }

    public class MenuSelectOption
    {
        public string Text;
        public string Value;
        /// <summary>
        /// With only a value, the same string is also used as the display text.
        /// </summary>
        public MenuSelectOption(string value)
        {
            this.Value = value;
            this.Text = value;
        }
        public MenuSelectOption(string value, string text)
        {
            this.Value = value;
            this.Text = text;
        }
    }
}
