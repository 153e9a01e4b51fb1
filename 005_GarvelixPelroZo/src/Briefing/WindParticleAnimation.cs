/*
 * Animates drifting wind streaks as a map overlay, sampling the atmospheric model for wind at each
 * particle's position at the current inspection time and level. StartAnimation seeds a particle
 * pool over an enlarged screen area and starts a timer. Each tick moves every active particle
 * along its wind, retires particles whose wind vanishes or turns sharply, advances each particle's
 * fade cycle, and tops the pool back up from dead particles or new ones. Draw then renders each
 * particle as a tapering polygon trailing behind it. A non-null stopwatch marks the running state,
 * and HardCancel clears it whenever the view, options or overlay membership change, so the next
 * Draw can restart from scratch.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.AccessControl;

namespace Garvelix.PelroZo.Briefing
{
	class WindParticleAnimation : MapOverlay
	{
		/// <summary>
		/// For both performance and safety, we must impose a maximum "delta" on
		/// the wind direction at each point of a wind particle's progress.
		/// </summary>
		const int MAXWINDDELTADEGREES = 30;
		
		private AtmosphericModelManager atmosphericModel;
		private WeatherWarningOptions weatherOptions;
		/// <summary>
		/// Null whenever the animation is stopped; dead entries stay in the list and are
		/// reinitialised rather than removed.
		/// </summary>
		private List<WindParticle> particles;
		private float opacity = 0.75f;
		private float particlesPerSquareCm = 0.5f;
		private IndependentTimer redrawTimer;
		private Stopwatch stopwatch;
		private static Random r = new Random();
		/// <summary>
		/// Scratch buffer shared by all particles; DrawParticle may replace it with a larger array
		/// through its ref parameter, so it only ever grows.
		/// </summary>
		private PointF[] arrowPolygon = new PointF[3];
		/// <summary>
		/// Scratch buffer for one particle's trail, with the current position at index 0 followed
		/// by older positions.
		/// </summary>
		private PointF[] linePoints = new PointF[60];

		public WindParticleAnimation(AtmosphericModelManager atmosphericModel, WeatherWarningOptions weatherOptions)
		{
			this.atmosphericModel = atmosphericModel;
			this.weatherOptions = weatherOptions;
			Layer = 15;
		}

		/// <summary>
		/// The opacity with which parcicles will be drawn.
		/// </summary>
		public float Opacity
		{
			get { return opacity; }
			set
			{
				// Clamps to 0..1, so 1.3 becomes 1. A change only repaints while running, because
				// Draw does nothing when stopped.
				value = Math.Max(value, 0f);
				value = Math.Min(value, 1f);
				if (value != opacity)
				{
					opacity = value;
					if (IsAnimating)
						Invalidate();
				}
			}
		}

		/// <summary>
		/// The number of particles to keep onscreen all the time, per square cm
		/// of surface area.
		/// </summary>
		public float ParticlesPerSquareCm
		{
			get { return particlesPerSquareCm; }
			set
			{
				// Clamps to 0..10 and rounds to one decimal, so 0.34 becomes 0.3 and 12 becomes
				// 10. Setting 0 does not stop the animation; the tick handler cancels it once
				// every particle has died.
				value = Math.Max(value, 0f);
				value = Math.Min(value, 10f);
				value = (float) Math.Round(value, 1);
				if (value != particlesPerSquareCm)
				{
					particlesPerSquareCm = value;
					if (particlesPerSquareCm != 0f && !IsAnimating)
						StartAnimation();
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this animation is currently running.
		/// </summary>
		public bool IsAnimating
		{
			// HardCancel nulls the stopwatch, so this also turns false after any cancel.
			get { return stopwatch != null; }
		}

		/// <summary>
		/// Gets a value indicating whether the map is being touched (panned or zoomed); the
		/// animation does not restart meanwhile.
		/// </summary>
		private bool IsTouchInProgress
		{
			get { return Map != null && Map.TouchInProgress; }
		}

		private Velocity GetWind(EarthPosition position)
		{
			bool inside_model_limit;
			// The final true flag and the out parameter are passed through to the model; the
			// inside-limit result is ignored.
			return atmosphericModel.GetWind(atmosphericModel.TimeService.EffectiveInspectionTime, position, atmosphericModel.InspectionLevel, true, out inside_model_limit);
		}

		private void OnAnimationTimerTick(object sender, EventArgs e)
		{
			if (particles == null) return;
			RectangleF poolBounds = GetPoolBounds(Map.Projection);
			// Pool area in centimetres times density. For example, a 200 mm by 150 mm pool at 0.5
			// per cm² gives 20 × 15 × 0.5 = 150 particles.
			int targetParticleCount = (int) (poolBounds.Width / ScaledRendering.MM(10f) * poolBounds.Height / ScaledRendering.MM(10f) * ParticlesPerSquareCm);
			TimeSpan elapsedTime = stopwatch.Elapsed;
			// Restarting each tick makes elapsedTime the time since the previous tick, so movement
			// follows real time even if ticks arrive late.
			stopwatch.Restart();
			float pixelsPerMMSI = ScaledRendering.MM(1.0f);

			int numParticlesAlive = 0;
			for (int i = 0; i < particles.Count; i++)
			{
				WindParticle p = particles[i];
				// Every particle that is not Dead counts toward the pool, including those still
				// WaitingToAppear.
				if (p.State != WindParticleState.Dead) numParticlesAlive++;
				if (!(p.State == WindParticleState.Dead || p.State == WindParticleState.Uninitialized) && IsValidVelocity(p.WorkingWind))
				{
					double distanceInMM = p.WorkingWind.Speed * pixelsPerMMSI * elapsedTime.TotalSeconds / Map.Projection.RoughPixelsPerNauticalMile;
					// Adding 180 moves the particle opposite to WorkingWind.Direction, and the
					// distance grows with wind speed and elapsed time.
					p.Position = GreatCircle.CalculatePosition(p.Position, p.WorkingWind.Direction + 180.0, distanceInMM);
					if (p.State == WindParticleState.Living || p.State == WindParticleState.Starting || p.State == WindParticleState.Dying)
					{
						Velocity newAnimationWind = GetWind(p.Position);
						// The particle is sent to Dying when it leaves the latitude band, when the
						// new wind is invalid, or when the wind turns more than 30 degrees either
						// way. Otherwise it adopts the new wind and keeps following the field.
						if (!IsValidPosition(p.Position) || !IsValidVelocity(newAnimationWind) ||
							BearingUtilities.GetDifference(p.WorkingWind.Direction, newAnimationWind.Direction) > MAXWINDDELTADEGREES ||
							BearingUtilities.GetDifference(p.WorkingWind.Direction, newAnimationWind.Direction) < -MAXWINDDELTADEGREES)
						{
							if (p.State != WindParticleState.Dying)
							{
								p.SetState(WindParticleState.Dying);
							}
						}
						else
							p.WorkingWind = newAnimationWind;
					}
				}
				p.AdvanceState(r);
			}

			// Only reached after ParticlesPerSquareCm is set to 0, as StartParticleDeath does: the
			// animation stops once the last particle has died.
			if (numParticlesAlive == 0 && particlesPerSquareCm == 0f)
			{
				HardCancel();
				return;
			}

			if (targetParticleCount > numParticlesAlive)
			{
				int numberOfNewParticles = targetParticleCount - numParticlesAlive;
				// Dead particles are reused from the end of this snapshot first; new WindParticle
				// objects are created only when none are left.
				List<WindParticle> deadParticles = particles.FindAll(delegate(WindParticle p) { return p.State == WindParticleState.Dead; });
				for (int i = 0; i < numberOfNewParticles; i++)
				{
					if (deadParticles.Count > 0)
					{
						InitializeParticle(deadParticles[deadParticles.Count - 1], poolBounds);
						deadParticles.RemoveAt(deadParticles.Count - 1);
					}
					else
					{
						WindParticle particle = new WindParticle();
						InitializeParticle(particle, poolBounds);
						particles.Add(particle);
					}
				}
			}

			Invalidate();
		}

		internal void DrawInternal(DrawingContext context)
		{
			if (!IsAnimating)
				return;

			RectangleF poolBounds = GetPoolBounds(Map.Projection);
			Color colour = Color.DarkBlue;
			// Fully opaque particles are merged into one path and filled once with this brush,
			// whose alpha comes only from the overlay Opacity.
			var brush = new SkyDemonSolidBrush(Color.FromArgb((int)(255 * Opacity), colour));
			using (System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath())
			{
				path.FillMode = System.Drawing.Drawing2D.FillMode.Winding;
				for (int i = 0; i < particles.Count; i++)
				{
					WindParticle p = particles[i];
					if (p.State != WindParticleState.Uninitialized && p.State != WindParticleState.Dead && IsValidVelocity(p.WorkingWind))
					{
						PointF point = Map.Projection.WorldToLocalPlatform(p.Position);

						try
						{
							// A false result means the trail lies wholly outside the pool, so the
							// particle is marked Dead and becomes available for reuse on the next
							// tick. On any exception the method returns without filling the path
							// built so far.
							if (!DrawParticle(context, p, Map.Projection, point, path, poolBounds, colour, ref arrowPolygon, ref linePoints))
								p.State = WindParticleState.Dead;
						}
						catch
						{
							//Ignore the error
							return;
						}

					}
				}
				context.DrawPath(path, brush, null);
			}
		}
		
		protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
		{
			//Ensure the animation is running if needs be and it's not paused
			if (ParticlesPerSquareCm != 0f && !IsTouchInProgress && !IsAnimating && weatherOptions.ShowWind)
			{
				StartAnimation();
				return;
			}
			
			DrawInternal(context);
		}

		public static bool IsValidVelocity(Velocity v)
		{
			// Besides the Invalid sentinel, speeds below 3 count as no wind, so calm areas never
			// spawn or draw particles.
			return v != Velocity.Invalid && v.Speed >= 3;
		}
		
		private bool DrawParticle(DrawingContext context, WindParticle p, PortableProjection projection, PointF point, System.Drawing.Drawing2D.GraphicsPath path, RectangleF poolBounds, Color colour, ref PointF[] arrowPolygon, ref PointF[] linePoints)
		{
			// The trail is one mm per unit of speed, capped at 50 mm, so a speed of 20 draws a 20
			// mm streak.
			float trailLength = ScaledRendering.MM((float) Math.Min(p.WorkingWind.Speed, 50.0));
            float pixelsPerMm = ScaledRendering.MM(1f);
			// A new history point is recorded only after the particle has moved at least 1 mm on
			// screen since the last one, which keeps the history sparse.
			if (p.Points.Count == 0 || PolygonUtilities.CalculateDistance(p.Points[p.Points.Count - 1], point) >= pixelsPerMm)
				p.Points.Add(point);

			int numLinePoints = 1;

			linePoints[0] = point;
			float totalLength = 0f;
			// Walks the history from newest to oldest, adding up segment lengths until the trail
			// length is reached. The last point is interpolated back along the final segment so
			// the streak ends exactly at trailLength.
			for (int i = p.Points.Count - 1; i >= 0; i--)
			{
				float dist = PolygonUtilities.CalculateDistance(linePoints[numLinePoints - 1], p.Points[i]);
				totalLength += dist;
				if (totalLength >= trailLength)
				{
					float distToGo = totalLength - trailLength;
					if (distToGo > 0)
					{
						PointF newPoint = PolygonUtilities.GetCirclePoint(p.Points[i], distToGo, PolygonUtilities.GetAngleBetween(p.Points[i], linePoints[numLinePoints - 1]));
						linePoints[numLinePoints++] = newPoint;
						break;
					}
					else
					{
						linePoints[numLinePoints++] = p.Points[i];
						break;
					}
				}
				else
				{
					// Skips duplicate points so that no zero-length segment feeds GetAngleBetween.
					if (p.Points[i] != linePoints[numLinePoints - 1])
						linePoints[numLinePoints++] = p.Points[i];
				}
			}

			if (numLinePoints < 2)
				return true;
				
			// Culls the particle only when both its head and its tail are outside the pool.
			if (!poolBounds.Contains(linePoints[0]) && !poolBounds.Contains(linePoints[numLinePoints - 1]))
				return false;
			
			float maxWidth = ScaledRendering.MMPrecise(0.5f);				

			// The polygon has n−1 points down one side, n−1 back up the other, and at least one
			// tip point in between. For example, 4 trail points need 7 slots.
			if (arrowPolygon.Length < numLinePoints * 2 - 1)
				arrowPolygon = new PointF[numLinePoints * 2 - 1];
			for (int i = 0; i < numLinePoints - 1; i++)
			{
				// Half-width tapers linearly from 0.25 mm at the head to nearly nothing at the
				// tail; the two sides are offset 90 degrees either side of each segment's
				// direction.
				var width = (1 - (i / (float)(numLinePoints - 1))) * maxWidth * (0.5f);
				float angle = PolygonUtilities.GetAngleBetween(linePoints[i], linePoints[i + 1]);
				arrowPolygon[i] = PolygonUtilities.GetCirclePoint(linePoints[i], width, angle - 90);
				arrowPolygon[arrowPolygon.Length - 1 - i] = PolygonUtilities.GetCirclePoint(linePoints[i], width, angle + 90);
			}
			// Every slot between the two sides is filled with the tail point, so a larger reused
			// buffer collapses its extra slots onto the tip.
			for (int i = numLinePoints - 1; i <= arrowPolygon.Length - numLinePoints; i++)
				arrowPolygon[i] = linePoints[numLinePoints - 1];

			// Fading particles are drawn on their own with combined alpha, for example a particle
			// opacity of 128 times an overlay opacity of 0.75 gives 96.
			if (path != null && p.Opacity >= 255)
				path.AddPolygon(arrowPolygon);
			else
				context.DrawPolygon(arrowPolygon, new SkyDemonSolidBrush(Color.FromArgb((int)(p.Opacity * this.Opacity), colour)), null);
			
			return true;
		}

		public void StartParticleDeath(TimeSpan maximumLivingTime)
		{
			if (!IsAnimating)
				throw new InvalidOperationException();

			// Goes through the property, so the density becomes 0 and the tick handler stops
			// adding particles.
			ParticlesPerSquareCm = 0;

			foreach (WindParticle p in particles)
			{
				if (p.State == WindParticleState.Uninitialized)
					p.State = WindParticleState.Dead;
				else if (p.State == WindParticleState.Starting)
					p.State = WindParticleState.Dying;
				else if (p.State == WindParticleState.Living)
				{
					// Shortens the remaining life of Living particles that would outlive the
					// limit. For example, 5 s left against a 2 s limit restarts the state clock
					// with a random life between 0 and 2 s.
					if ((p.StateChanged + TimeSpan.FromMilliseconds(p.TimeInState)) - DateTime.UtcNow > maximumLivingTime)
					{
						//this particle has got to be dead before the generation ends

						TimeSpan newTimeInState = TimeSpan.FromMilliseconds(r.NextDouble() * maximumLivingTime.TotalMilliseconds);
						p.StateChanged = DateTime.UtcNow;
						p.TimeInState = (int)newTimeInState.TotalMilliseconds;
					}
				}
			}
		}

		private void StartAnimation() {
			if (IsAnimating) {
				throw new InvalidOperationException();
			}
			RectangleF poolBounds = GetPoolBounds(Map.Projection);
			int initialTotalAppearingParticles = (int) (poolBounds.Width / ScaledRendering.MM(10f) * poolBounds.Height / ScaledRendering.MM(10f) * particlesPerSquareCm);
			particles = new List<WindParticle>(initialTotalAppearingParticles);
			float pixelsPerMMSI = ScaledRendering.MM(1.0f);
			for (int i = 0; i < initialTotalAppearingParticles; i++)
			{
				WindParticle p = new WindParticle();
				InitializeParticle(p, poolBounds);
				// Initial particles wait a random 0–2000 ms before fading in, so the first frame
				// does not show them all appearing at once.
				if (p.State == WindParticleState.Starting)
					p.SetState(WindParticleState.WaitingToAppear);
				p.TimeInState = (int)(r.NextDouble() * 2000.0);
				particles.Add(p);
			}

			int fps = MAXWINDDELTADEGREES;
			redrawTimer = new IndependentTimer(TimeSpan.FromMilliseconds(1000 / fps));
			redrawTimer.Tick += OnAnimationTimerTick;
			redrawTimer.Start();
			stopwatch = new Stopwatch();
			stopwatch.Start();
		}

		private WindParticle InitializeParticle(WindParticle particle, RectangleF poolBounds)
		{
			float x = poolBounds.X + (float) r.NextDouble() * poolBounds.Width;
			float y = poolBounds.Y + (float) r.NextDouble() * poolBounds.Height;
			EarthPosition position = Map.Projection.LocalToWorldPlatform(new PointF(x, y));
			particle.Points.Clear();
			particle.Position = position;
			bool inside_model_limit;
			particle.WorkingWind = atmosphericModel.GetWind(atmosphericModel.TimeService.EffectiveInspectionTime, position, atmosphericModel.InspectionLevel, true, out inside_model_limit);
			// Particles outside the latitude band start as Dead and are recycled on the next tick.
			particle.State = IsValidPosition(position) ? WindParticleState.Starting : WindParticleState.Dead;
			particle.StateChanged = DateTime.UtcNow;
			return particle;
		}

		private bool IsValidPosition(EarthPosition position)
		{
			return position.LatitudeInDegrees < 84 && position.LatitudeInDegrees > -60;
		}

		/// <summary>
		/// Returns the "bounds" within which particles may exist in the current
		/// projection, in projection-local platform coordinates.
		/// </summary>
		private RectangleF GetPoolBounds(PortableProjection projection)
		{

			RectangleF bounds = projection.GetClientBoundsInPlatformCoordinates();
			// The pool extends 10 mm beyond each side of the visible area, so particles can drift
			// in from just off-screen.
			bounds.Inflate(ScaledRendering.MM(10f), ScaledRendering.MM(10f));
			// Try to spot strong north wind along top
			Velocity arbitraryWind = GetWind(projection.LocalToWorldPlatform(new PointF(bounds.X + bounds.Width / 2, bounds.Y)));
			if (arbitraryWind != Velocity.Invalid && BearingUtilities.AreAnglesClose(arbitraryWind.Direction, 0, 90))
			{
				// Strong northerly wind => particles can be anywhere along top, so inflate
				double speed = arbitraryWind.Speed * Math.Cos(BearingUtilities.GetDifference(arbitraryWind.Direction, 0) * 0.01745329238474369);
				// The top edge grows by moving Y up and adding the same amount to Height; the
				// bottom and right edges need only a larger Height or Width.
				bounds.Y -= ScaledRendering.MM(KnotsToMM(speed));
				bounds.Height += ScaledRendering.MM(KnotsToMM(speed));
			}
			// Try to spot strong west wind along left
			arbitraryWind = GetWind(projection.LocalToWorldPlatform(new PointF(bounds.X, bounds.Y + bounds.Height / 2)));
			if (arbitraryWind != Velocity.Invalid && BearingUtilities.AreAnglesClose(arbitraryWind.Direction, 270, 90))
			{
				// Strong westerly wind => particles can be anywhere along left, so inflate
				double speed = arbitraryWind.Speed * Math.Cos(BearingUtilities.GetDifference(arbitraryWind.Direction, 270) * 0.01745329238474369);
				bounds.X -= ScaledRendering.MM(KnotsToMM(speed));
				bounds.Width += ScaledRendering.MM(KnotsToMM(speed));
			}
			// Try to spot strong south wind along bottom
			arbitraryWind = GetWind(projection.LocalToWorldPlatform(new PointF(bounds.X + bounds.Width / 2, bounds.Bottom)));
			if (arbitraryWind != Velocity.Invalid && BearingUtilities.AreAnglesClose(arbitraryWind.Direction, 180, 90))
			{
				// Strong southerly wind => particles can be anywhere along bottom, so inflate
				double speed = arbitraryWind.Speed * Math.Cos(BearingUtilities.GetDifference(arbitraryWind.Direction, 180) * 0.01745329238474369);
				bounds.Height += ScaledRendering.MM(KnotsToMM(speed));
			}
			// Try to spot strong east wind along right
			arbitraryWind = GetWind(projection.LocalToWorldPlatform(new PointF(bounds.Right, bounds.Y + bounds.Height / 2)));
			if (arbitraryWind != Velocity.Invalid && BearingUtilities.AreAnglesClose(arbitraryWind.Direction, 90, 90))
			{
				// Strong easterly wind => particles can be anywhere along right, so inflate
				double speed = arbitraryWind.Speed * Math.Cos(BearingUtilities.GetDifference(arbitraryWind.Direction, 90) * 0.01745329238474369);
				bounds.Width += ScaledRendering.MM(KnotsToMM(speed));
			}
			return bounds;
		}

		private float KnotsToMM(double knots)
		{
			// Returns the value unchanged, so one knot of wind component maps to one millimetre of
			// pool extension.
			return (float) knots;
		}

		protected internal override void OnAddedToMap()
		{
			base.OnAddedToMap();
			// These subscriptions are undone in OnRemovedFromMap, which also cancels the running
			// animation.
			Map.Projection.VisibleAreaChanged += OnVisibleAreaChanged;
			weatherOptions.OptionsChanged += OnWeatherOptionsChanged;
			atmosphericModel.ForecastDataChanged += OnForecastDataChanged;
		}

		protected internal override void OnRemovedFromMap()
		{
			base.OnRemovedFromMap();
			Map.Projection.VisibleAreaChanged -= OnVisibleAreaChanged;
			weatherOptions.OptionsChanged -= OnWeatherOptionsChanged;
			atmosphericModel.ForecastDataChanged -= OnForecastDataChanged;
			HardCancel();
		}

		private void OnForecastDataChanged(object sender, ForecastDataEventArgs e)
		{
			if (IsAnimating && e.Reason == ForecastDataChangedReason.DataUpdate)
			{
				//Destroy all particles with no wind data
				foreach(WindParticle particle in particles)
				{
					// Only particles still in the Uninitialized state with an Invalid wind are
					// killed here; all others keep their current wind.
					if (particle.State == WindParticleState.Uninitialized && particle.WorkingWind == Velocity.Invalid)
						particle.State = WindParticleState.Dead;
				}
			}
		}

		private void OnWeatherOptionsChanged(object sender, EventArgs e)
		{
			if (IsAnimating && !weatherOptions.ShowWind)
			{
				HardCancel();
				return;
			}
			else if (!IsAnimating && weatherOptions.ShowWind)
			{
				// A repaint is enough to restart: Draw starts the animation when ShowWind is on,
				// the density is non-zero and no touch is in progress.
				Invalidate();
				return;
			}
		}

		private void OnVisibleAreaChanged(object sender, EventArgs e)
		{
			//Wind overlay must be updated on display options change
			HardCancel();
		}

		/// <summary>
		/// Dropping the stopwatch makes IsAnimating false, and dropping the particle list makes any
		/// later timer tick return at once. The next Draw that meets the start conditions rebuilds
		/// the pool for the current view.
		/// </summary>
		private void HardCancel()
		{
			if (IsAnimating)
			{
				particles = null;
				stopwatch.Stop();
				stopwatch = null;
				redrawTimer.Stop();
				redrawTimer = null;
			}
		}
	}
}
