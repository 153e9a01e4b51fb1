using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Briefing
{
	internal class WindParticle
	{
		private const int TIMETOAPPEAR = 800; //ms
		private const int TIMETODISAPPEAR = 1000; //ms
		
		public WindParticleState State;
		public EarthPosition Position;
		public Velocity WorkingWind;
		public DateTime StateChanged;
		public byte Opacity; //0 to 255 (100% opaque)
		public int TimeInState; //ms
		public List<PointF> Points;

		public WindParticle()
		{
			Points = new List<PointF>(75);
		}

		public void SetState(WindParticleState newState)
		{
			this.State = newState;
			this.StateChanged = DateTime.UtcNow;
		}

		/// <summary>
		/// Advance through the state particle life cycle. Changes the state if necessary and
		/// updates opacity values.
		/// </summary>
		internal void AdvanceState(Random r)
		{
			// Each state's timer is measured from StateChanged, so every SetState resets it.
			TimeSpan timeInState = DateTime.UtcNow - this.StateChanged;

			switch (State)
			{
				case WindParticleState.Starting:
					{
						// A particle fades in over 800 ms; for example, at 400 ms its opacity is
						// 127.
						double animationFactor = Math.Max(Math.Min(timeInState.TotalMilliseconds / TIMETOAPPEAR, 1.0), 0.0);
						if (animationFactor >= 1.0)
						{
							SetState(WindParticleState.Living);
							// After fading in, a particle lives for a random time of 2 to 7 s
							// before it starts fading out.
							TimeInState = (int)(r.NextDouble() * 5000.0 + 2000.0);
							Opacity = 255;
						}
						else
							Opacity = (byte)(animationFactor * 255);
						break;
					}
				case WindParticleState.Living:
					{
						if (timeInState.TotalMilliseconds >= TimeInState)
						{
							SetState(WindParticleState.Dying);
							return;
						}

						//Don't scan all around it to see if the wind is very different, that's too slow,
						//we'll just fade the breeze out
						break;
					}
				case WindParticleState.Dying:
					{
						// A particle fades out linearly over 1000 ms and then becomes Dead, ready
						// to be reused.
						double animationFactor = Math.Max(Math.Min(timeInState.TotalMilliseconds / TIMETODISAPPEAR, 1.0), 0.0);
						if (animationFactor >= 1.0)
						{
							SetState(WindParticleState.Dead);
						}
						else
							Opacity = (byte)((1.0 - animationFactor) * 255);
						break;
					}
				case WindParticleState.WaitingToAppear:
					{
						if (timeInState.TotalMilliseconds >= TimeInState)
							this.SetState(WindParticleState.Starting);
						break;
					}
			}
		}
	}
}
