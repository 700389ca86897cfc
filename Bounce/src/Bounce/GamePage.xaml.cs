/*
 * Runs the game screen: an XNA GameTimer raises OnUpdate and OnDraw about 30 times a second while
 * the page shares the graphics device with Silverlight. The accelerometer event stores the latest
 * reading, and OnUpdate uses it to move the player ball. Spike balls are added over time, and a
 * hit from any of them ends the round by navigating to the result page with the seconds survived.
 * Arriving on the page loads textures, starts the timer and sensor and resets play; leaving stops
 * and releases them.
 */
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using System;
using Bounce.Enums;

namespace Bounce
{
    public partial class GamePage : PhoneApplicationPage
    {
        private AccelerometerReading accReading;
        private Accelerometer acc;
        private float speedFactor = 10;
        private MoveVertical vertical;
        private MoveHorizontal horizontal = MoveHorizontal.Right;
        private ContentManager contentManager;
        private GameTimer timer;
        SpriteBatch spriteBatch;
        private Texture2D background;
        private Texture2D ball;
        private Texture2D spikeBall;
        private Vector2 position = new Vector2(200, 600);
        private float radius;
        private UIElementRenderer uiRenderer;
        private List<SpikeBall> enemies = new List<SpikeBall>();
        int newEnemy = 0;
        int gameTime = 0;
        int currentFrame = 0;

        public GamePage()
        {
            InitializeComponent();
            contentManager = ((App)Application.Current).Content;
            // 60 fps => 1/60*1000*10000 = 166666.6f;    - default 166666.6f 
            // 30 fps => 1/30*1000*10000 = 333333.3f;
            timer = new GameTimer();
            // 333333 ticks is about 33 ms, so Update runs about 30 times a second and the 30-frame
            // count in OnUpdate equals one second.
            timer.UpdateInterval = TimeSpan.FromTicks(333333);
            timer.Update += OnUpdate;
            timer.Draw += OnDraw;
            // The UI renderer takes its size from the page's layout, so it is created and resized
            // in the layout handler instead of here.
            LayoutUpdated += GamePage_LayoutUpdated;
        }
       
        /// <summary>
        /// Centres the player and leaves a single spike ball with speed 4. It builds that ball from
        /// the spikeBall texture, so it must run after OnNavigatedTo has loaded the texture.
        /// </summary>
        private void ResetGameplay()
        {
            gameTime = 0;
            position = new Vector2(240, 400);
            enemies.Clear();
            enemies.Add(new SpikeBall(spikeBall, new Vector2(400, 200), 4));
                      
            tbResult.Text = gameTime.ToString();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Sharing mode lets XNA draw on this Silverlight page; OnNavigatedFrom switches it off
            // again.
            SharedGraphicsDeviceManager.Current.GraphicsDevice.SetSharingMode(true);
            spriteBatch = new SpriteBatch(SharedGraphicsDeviceManager.Current.GraphicsDevice);
            background = contentManager.Load<Texture2D>("pitch");
            ball = contentManager.Load<Texture2D>("basketball3");
            spikeBall = contentManager.Load<Texture2D>("basket2");
            //radius is half of the ball
            radius = (ball.Width/2) * 0.35f;
            timer.Start();
            acc = new Accelerometer();
            acc.CurrentValueChanged += new EventHandler<SensorReadingEventArgs<AccelerometerReading>>(acc_CurrentValueChanged);
            acc.Start();
            ResetGameplay();
            base.OnNavigatedTo(e);
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the default back navigation and going to MainPage makes Back lead to the
            // menu instead of the previous page.
            e.Cancel = true;
            NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            base.OnBackKeyPress(e);
        }

        protected override void OnNavigatingFrom(System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // The sensor stops as soon as navigation begins; OnNavigatedFrom then detaches the
            // handler and disposes the sensor.
            acc.Stop();
            base.OnNavigatingFrom(e);
        }

        private void acc_CurrentValueChanged(object sender, SensorReadingEventArgs<AccelerometerReading> e)
        {
            accReading = e.SensorReading;
        }

        /// <summary>
        /// Rebuilds the renderer only when the page has a positive size that differs from the
        /// current texture, because LayoutUpdated can be raised many times.
        /// </summary>
        private void GamePage_LayoutUpdated(object sender, EventArgs e)
        {
            int localWidth = (int)ActualWidth;
            int localHeight = (int)ActualHeight;

            if (localWidth <= 0 || localHeight <= 0)
                return;

            if (uiRenderer != null &&
                uiRenderer.Texture != null &&
                uiRenderer.Texture.Width == localWidth &&
                uiRenderer.Texture.Height == localHeight)
                return;

            if (uiRenderer != null)
                uiRenderer.Dispose();

            uiRenderer =
                new UIElementRenderer(this, localWidth, localHeight);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            timer.Stop();
            acc.Stop();
            // OnNavigatedTo makes a new sensor on each visit, so this one is released.
            acc.CurrentValueChanged -= acc_CurrentValueChanged;
            acc.Dispose();
            ResetGameplay();
            SharedGraphicsDeviceManager.Current.GraphicsDevice.SetSharingMode(false);
            base.OnNavigatedFrom(e);
        }       

        private void OnUpdate(object sender, GameTimerEventArgs e)
        {
            int[] array = new int[31];
            int i = 0;
            // Thirty updates make one second, at which point gameTime and newEnemy each advance by
            // one.
            currentFrame++;
            if(currentFrame >= 30)
            {
                gameTime++;
                newEnemy++;
                currentFrame = 0;
              // newEnemy counts seconds. At 20 a ball enters at (800, 480); at 40 another enters
              // at (0, 0) and the count restarts, so a ball is added every 20 seconds. Since i
              // starts at 0 on each call, each new ball gets speed 5.
              if(newEnemy == 20 && i <= 30)
                {
                    array[i] = (i + 5);
                    enemies.Add(new SpikeBall(spikeBall, new Vector2(800, 480), array[i]));
                    i++;
                }
             else if (newEnemy == 40 && i <= 30)
                {
                    array[i] = (i + 5);
                    enemies.Add(new SpikeBall(spikeBall, new Vector2(0, 0), array[i]));
                    i++;
                    newEnemy = 0;
                }
               // In trial mode play ends after 50 seconds, and that score is sent to the result
               // page.
               if (App.IsTrial && gameTime == 50)
                {
                    NavigationService.Navigate(new Uri(string.Format("/Result.xaml?result={0}", gameTime), UriKind.Relative));
                    tbResult.Text = gameTime.ToString();                    
                }
            }
           // Clamps the centre into the 480 by 800 screen, inset by the radius so the whole ball
           // stays visible.
           if (position.Y < radius)
                position.Y = radius;
            if (position.Y > 800 - radius)
                position.Y = 800 - radius;
            if (position.X < radius)
                position.X = radius;
            if (position.X > 480 - radius)
                position.X = 480 - radius;

            // The clamp runs before the move, so a move can carry the ball past an edge until the
            // next update clamps it. The Z reading drives vertical motion and X drives horizontal;
            // for example, a reading of 0.5 at speedFactor 10 moves 5 pixels.
            if (position.Y >= radius && position.Y - radius <= 800 - radius)
                position.Y += accReading.Acceleration.Z * speedFactor;
            if (position.X >= radius && position.X - radius <= 480 - radius)
                position.X += accReading.Acceleration.X * speedFactor;

            // Each spike ball moves before its collision test, and a hit navigates to the result
            // page with the seconds survived.
            foreach (SpikeBall spikeBall in enemies)
            {
                spikeBall.Update();
                if (CheckCollision(spikeBall))
                {
                    NavigationService.Navigate(new Uri(string.Format("/Result.xaml?result={0}", gameTime), UriKind.Relative));
                }
            }

            tbResult.Text = gameTime.ToString();
            
        }
        private void OnDraw(object sender, GameTimerEventArgs e)
        {
            SharedGraphicsDeviceManager.Current.GraphicsDevice.Clear(Color.CornflowerBlue);
            // The page's Silverlight elements, such as the score text, are rendered into a texture
            // that is drawn last so it appears above the sprites.
            uiRenderer.Render();
            spriteBatch.Begin();
            spriteBatch.Draw(background, new Vector2(0, 0), Color.White);
            // Setting the origin at the texture centre makes position the ball's centre, which
            // matches the radius used for clamping and collisions.
            spriteBatch.Draw(ball, position, null, Color.White, 1f,
             new Vector2(ball.Width / 2, ball.Height / 2), 0.3f, SpriteEffects.None, 0f);
            foreach (SpikeBall spikeBall in enemies)
            {
                spikeBall.Draw(spriteBatch);
            }           
            spriteBatch.Draw(uiRenderer.Texture, Vector2.Zero, Color.White);
            spriteBatch.End();
        }
        /// <summary>
        /// Compares the squared distance between centres with 0.4 times the squared sum of the
        /// radii, so a hit needs the centres within about 63 percent of that sum. For example,
        /// radii 35 and 10 give 45; 2025 times 0.4 is 810, so the centres must be closer than about
        /// 28.5.
        /// </summary>
        private bool CheckCollision(SpikeBall spikeBall)
        {
            bool isCollide = false;
            float dx = position.X - spikeBall.Position.X;
            float dy = position.Y - spikeBall.Position.Y;
            float combinationOfTheRadii = this.radius + spikeBall.Radius;

            if (dx * dx + dy * dy < (combinationOfTheRadii) * (combinationOfTheRadii) * 0.4f)
                isCollide = true;

            return isCollide;
        }
        
    }
}
