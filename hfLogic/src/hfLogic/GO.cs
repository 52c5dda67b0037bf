/*
 * GO is one on-screen game object with position, motion, scale, alpha and a sprite-sheet frame
 * state. The two HitTest overloads map a point onto the object's scaled image rectangle and raise
 * Clicked on a hit. The Animation* methods drive two pieces of shared state, alpha and
 * sprite_paused: AnimationIsVisible reads alpha alone, and AnimationIsPlaying also needs the
 * object unpaused. The enumerator yields the object itself, so a single GO can go wherever a
 * sequence of IAnimationResolver is expected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Core;

namespace hfLogic
{
    public class GO : IAnimationResolver, IEnumerable<IAnimationResolver>
    {
        public Card card;
        public int image_index;  //image_hand_.Count
        public int xpos;  //center x
        public int ypos;  //center = y
        public int xdest;
        public int ydest;
        public int xspeed;
        public int yspeed;
        public float scale;
        public float bonus_effect;
        /// <summary>
        /// Starts at 1, so a new object is visible; zero hides it and makes both AnimationIsPlaying
        /// and AnimationIsVisible false.
        /// </summary>
        public float alpha = 1.0f;
        public int timer;
        public float angle;
        public float angle_speed;
        public BehaviorType type;
        public bool selected;

        public GoJustify justify;

        public int loops;

        // ── Sprite sheet animation (optional) ──
        public int sprite_base_index;
        public int sprite_frame_count;
        public int sprite_ticks_per_frame = 4;
        public bool sprite_paused;
        public bool sprite_persistent;
        public bool sprite_hold_last_frame;
        /// <summary>
        /// Invoked at the end of AnimationStart, after the frame, timer, loops and alpha have been
        /// reset, so the callback sees the fresh state.
        /// </summary>
        public Action<GO>? sprite_on_begin;
        public Action<GO>? sprite_on_complete;

        public event EventHandler? Clicked;

        protected virtual void OnClicked(EventArgs e) => Clicked?.Invoke(this, e);

        /// <summary>
        /// Hit-test using scaled image dimensions. The "justify center" means CenterMiddle.
        /// </summary>
        public bool HitTest(Size size, Point location)
        {
            var foundHit = false;
            var center = new Point(this.xpos, this.ypos);
            float scale = this.scale;

            // The rectangle is centred on (xpos, ypos) and scaled about that point: a 100x40 image
            // at scale 0.5 centred at (200,100) gives left 175, right 225, top 90, bottom 110,
            // with the edges inclusive.
            var left = center.X - (size.Width / 2f * scale);
            var right = center.X + (size.Width / 2f * scale);
            var top = center.Y - (size.Height / 2f * scale);
            var bottom = center.Y + (size.Height / 2f * scale);

            if (location.X >= left && location.X <= right &&
                location.Y >= top && location.Y <= bottom)
            {
                foundHit = true;
                // Clicked fires only on a hit, so calling HitTest also notifies subscribers and is
                // not a pure query.
                OnClicked(EventArgs.Empty);
            }
            return foundHit;
        }

        /// <summary>
        /// Hit-test accounting for a justify alignment.
        /// justify=CenterMiddle means the GO sits at its center point.
        /// </summary>
        public bool HitTest(Size size, Point location, GoJustify justify)
        {
            float cx, cy;

            // cx and cy are the anchor point inside the unscaled image that (xpos, ypos) stands
            // for; CenterMiddle and any value not listed fall to the default centre anchor.
            switch (justify)
            {
                case GoJustify.CenterLeft: cx = 0f; cy = size.Height / 2f; break;
                case GoJustify.CenterRight: cx = size.Width; cy = size.Height / 2f; break;
                case GoJustify.TopLeft: cx = 0f; cy = 0f; break;
                case GoJustify.TopMiddle: cx = size.Width / 2f; cy = 0f; break;
                case GoJustify.TopRight: cx = size.Width; cy = 0f; break;
                case GoJustify.BottomLeft: cx = 0f; cy = size.Height; break;
                case GoJustify.BottomMiddle: cx = size.Width / 2f; cy = size.Height; break;
                case GoJustify.BottomRight: cx = size.Width; cy = size.Height; break;
                default: cx = size.Width / 2f; cy = size.Height / 2f; break; // CenterMiddle
            }

            float scale = this.scale;
            // The anchor offset is scaled before it is subtracted: TopRight with a 100x40 image at
            // scale 0.5 and xpos 300 gives left 250, right 300, top at ypos.
            float left = xpos - cx * scale;
            float top = ypos - cy * scale;
            float right = left + size.Width * scale;
            float bottom = top + size.Height * scale;

            if (location.X >= left && location.X <= right &&
                location.Y >= top && location.Y <= bottom)
            {
                OnClicked(EventArgs.Empty);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rewinds to the first sheet frame and makes the object visible and unpaused, so
        /// AnimationIsPlaying becomes true.
        /// </summary>
        public void AnimationStart()
        {
            image_index = sprite_base_index;
            timer = 0;
            loops = 1;
            alpha = 1;
            sprite_paused = false;
            sprite_on_begin?.Invoke(this);
        }


        public bool AnimationIsPlaying => alpha > 0 && !sprite_paused;

        public bool AnimationIsVisible => alpha > 0;

        /// <summary>
        /// Same rewind as AnimationStart but left paused and without the begin callback, so the
        /// first frame stays visible.
        /// </summary>
        public virtual GO AnimationReset()
        {
            image_index = sprite_base_index;
            timer = 0;
            sprite_paused = true;
            alpha = 1;
            return this;
        }

        /// <summary>
        /// Pauses as well as hiding, so a later AnimationShow makes the object visible but still
        /// not playing until it is started or unpaused elsewhere.
        /// </summary>
        public virtual GO AnimationHide()
        {
            alpha = 0;
            sprite_paused = true;
            return this;
        }

        public virtual GO AnimationShow()
        {
            alpha = 1;
            return this;
        }

        public virtual GO AnimationHold()
        {
            sprite_paused = true;
            return this;
        }

        /// <summary>
        /// Unlike AnimationHide, this leaves sprite_paused alone and switches the behaviour to
        /// noAction.
        /// </summary>
        public virtual GO AnimationStop()
        {
            alpha = 0;
            type = BehaviorType.noAction;
            return this;
        }

        public virtual GO AnimationResolved => this;

        /// <summary>
        /// A single object enumerates as a one-item sequence containing itself.
        /// </summary>
        public IEnumerator<IAnimationResolver> GetEnumerator()
        {
            yield return this;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            => GetEnumerator();

        public void AnimationClear()
        {
        }
    }
}
