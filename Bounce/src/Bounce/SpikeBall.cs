/*
 * Models an enemy ball that moves diagonally at a fixed speed per update and bounces inside a 480
 * by 800 area. Its horizontal and vertical directions are chosen at random when it is built.
 * Update moves it and flips a direction once it passes an edge inset by its radius, and Draw
 * renders it centred on its position.
 */
using Bounce.Enums;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Bounce
{
    public class SpikeBall
    {
        private Texture2D texture;
        private Vector2 position;
        private int radius;
        private int speed;
        private MoveHorizontal horizontal;
        private MoveVertical vertical;

        public Vector2 Position
        {
            get{return position;}
        }

        public int Radius
        {
            get{return radius;}
        }

        public SpikeBall(Texture2D texture, Vector2 position, int speed)
        {
            this.texture = texture;
            this.position = position;
            this.speed = speed;
            // The sprite is drawn at scale 0.2, so the radius is 0.2 of the half width; the cast
            // drops the fraction, e.g. a width of 100 gives 10.
            radius = (int)((texture.Width / 2) * 0.2f);
            // Because the seed is the current millisecond, balls built in the same millisecond get
            // the same directions.
            Random rand = new Random(DateTime.Now.Millisecond);
            if (rand.Next(0, 2) == 0)
                horizontal = MoveHorizontal.Left;
            else
                horizontal = MoveHorizontal.Right;
            if (rand.Next(0, 2) == 0)
                vertical = MoveVertical.Up;
            else
                vertical = MoveVertical.Down;
        }
        /// <summary>
        /// The turn happens after the move, so a ball can pass an edge by up to speed. At speed 5
        /// and radius 10, X moving left from 12 reaches 7, turns, and is back at 12 on the next
        /// update. A ball entering at X 800 and moving right turns left on its first update.
        /// </summary>
        public void Update()
        {
            if(horizontal == MoveHorizontal.Left)
            {
                position.X -= speed;
                if (position.X < radius)  
                    horizontal = MoveHorizontal.Right;  
            }
            else
            {
                position.X += speed;
                if (position.X > 480 - radius)
                    horizontal = MoveHorizontal.Left;  
            }
            if (vertical == MoveVertical.Up)
            {
                position.Y -= speed;
                if (position.Y < radius)  
                    vertical = MoveVertical.Down;
            }
            else
            {
                position.Y += speed;
                if (position.Y > 800 - radius)  
                    vertical = MoveVertical.Up;
            }
        }
        public void Draw(SpriteBatch spriteBatch)
        {
            // Origin at the texture centre makes position the sprite's centre, drawn at scale 0.2
            // to match the radius.
            spriteBatch.Draw(texture, position, null, Color.White, 1f,
             new Vector2(texture.Width / 2, texture.Height / 2), 0.2f, SpriteEffects.None, 0f);
        }
    }
}
