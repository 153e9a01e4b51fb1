using System;
using System.Collections.Generic;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Holds <see cref="WeakAirfieldReference">weak</see> references to <see cref="Aerodrome"/> objects. 
	/// In addition to simply remembering which airfields the user still wants to see, this class
	/// also resolves the weak references to strong ones whenever the airfields change.
	/// If an airfield is deleted, it will no longer be resolved. If one is then imported
	/// it will appear in the list - but just as a weak reference, so this should be taken into
	/// account.
	/// <para>
	/// The airfields are compared on ICAO identifier if they have the same, or on position
	/// with a small distance tolerance if not.
	/// </para>
	/// </summary>
	public class WeakAirfieldCollection
	{
		/// <summary>
		/// Keep a list of weak airfield references.
		/// </summary>
		private List<WeakAirfieldReference> airfields;

		/// <summary>
		/// The airfield manager used to resolve the weak references.
		/// </summary>
		private AerodromeManager airfieldManager;

		/// <summary>
		/// If airfields have been added or removed, the list of airfields need
		/// to be resolved again.
		/// </summary>
		private bool cacheDirty;

		/// <summary>
		/// Construct the WeakAirfieldCollection.
		/// </summary>
		public WeakAirfieldCollection()
		{
			this.airfields = new List<WeakAirfieldReference>();
		}

		/// <summary>
		/// Determines whether the collection contains the specified airfield.
		/// </summary>
		public bool Contains(Aerodrome airfield)
		{
			foreach (WeakAirfieldReference r in airfields)
			{
				// A matching identifier succeeds at once. Otherwise position is tried: latitude
				// and longitude must each differ by under 0.1 degrees, and only then is the
				// great-circle distance compared with DISTANCETOLERANCE. The cheap degree check
				// skips the distance calculation for most entries.
				if (r.Icao != null && r.Icao == airfield.IcaoEntity) return true;
				else if (Math.Abs(airfield.Position.LatitudeInDegrees - r.Position.LatitudeInDegrees) < 0.1 &&
					Math.Abs(airfield.Position.LongitudeInDegrees - r.Position.LongitudeInDegrees) < 0.1 &&
					GreatCircle.CalculateDistance(airfield.Position, r.Position) <= DISTANCETOLERANCE) return true;
			}
			return false;
		}

		/// <summary>
		/// Gets the weak references to airfields.
		/// </summary>
		public IEnumerable<WeakAirfieldReference> AirfieldReferences
		{
			get
			{
				return this.airfields;
			}
		}

		/// <summary>
		/// Initializes the WeakAirfieldCollection to reference the given airfield manager. 
		/// Until this is set, an unresolved airfield collection must not be used. 
		/// This cannot be changed.
		/// </summary>
		public void Initialize(AerodromeManager airfieldManager)
		{
			if (airfieldManager == null) throw new ArgumentNullException();
			// Passing the same manager again does nothing, so GetResolvedAirfields can call this
			// on every read. A different manager throws, because the event subscription belongs to
			// the first one.
			if (this.airfieldManager != null && this.airfieldManager != airfieldManager) throw new InvalidOperationException();
			if (this.airfieldManager == null)
			{
				this.airfieldManager = airfieldManager;
				airfieldManager.EntitiesChanged += OnAirfieldsChanged;
				// Marked dirty so that references added before any manager existed are resolved on
				// the first read.
				this.cacheDirty = true;
			}
		}

		/// <summary>
		/// Returns a list of resolved airfields. If the airfield manager has changed since we
		/// last made a resolution attempt, a fresh resolution will be made. This should still
		/// be pretty fast, as most airfields already will have been resolved, so it will be
		/// a matter of an index lookup.
		/// </summary>
		public IEnumerable<Aerodrome> GetResolvedAirfields(AerodromeManager airfieldManager)
		{
			// This is an iterator body, so this call and the resolution only run when enumeration
			// starts. Any ArgumentNullException appears then, not at the call.
			Initialize(airfieldManager);
			if (this.cacheDirty)
			{
				ResolveAirfields();
				this.cacheDirty = false;
			}
			foreach (WeakAirfieldReference ar in airfields)
			{
				// Unresolved references are skipped but kept. If a matching airfield is imported
				// later, it appears here again.
				if (ar.ResolvedAirfield != null) yield return ar.ResolvedAirfield;
			}
		}

		private void OnAirfieldsChanged(object sender, EventArgs e)
		{
			// This only marks the cache dirty. The lookups wait until the next enumeration.
			this.cacheDirty = true;
			OnResolvedAirfieldsChanged(e);
		}

		/// <summary>
		/// Tries to resolve all weak airfield references to strong ones.
		/// </summary>
		private void ResolveAirfields()
		{
			foreach (WeakAirfieldReference a in airfields)
			{
				Aerodrome real = null;
				// A reference with an identifier never falls back to position. If the identifier
				// lookup fails, the reference stays unresolved.
				if (a.Icao != null) real = airfieldManager.FindByIcao(a.Icao);
				else real = airfieldManager.FindNearest(a.Position, DISTANCETOLERANCE);
				// Assigned on every pass, so a reference whose airfield was deleted drops the old
				// airfield.
				a.ResolvedAirfield = real;
			}
		}

		/// <summary>
		/// This event is fired when the resolved airfields cache becomes invalid.
		/// </summary>
		public event EventHandler ResolvedAirfieldsChanged;

		/// <summary>
		/// Raises the ResolvedAirfieldsChanged event.
		/// </summary>
		protected virtual void OnResolvedAirfieldsChanged(EventArgs e)
		{
			if (ResolvedAirfieldsChanged != null) ResolvedAirfieldsChanged(this, e);
		}

		/// <summary>
		/// Adds an airfield as a weak reference.
		/// </summary>
		/// <param name="airfield">The airfield to add.</param>
		public void AddAirfield(Aerodrome airfield)
		{
			foreach (WeakAirfieldReference r in airfields)
			{
				if (r.Icao != null && r.Icao == airfield.IcaoEntity) return;
				else if (Math.Abs(airfield.Position.LatitudeInDegrees - r.Position.LatitudeInDegrees) < 0.1 &&
					Math.Abs(airfield.Position.LongitudeInDegrees - r.Position.LongitudeInDegrees) < 0.1 &&
					GreatCircle.CalculateDistance(airfield.Position, r.Position) <= DISTANCETOLERANCE) return;
			}
			// The airfield itself is stored as already resolved, so it shows up without waiting
			// for a lookup.
			airfields.Add(new WeakAirfieldReference(airfield.Position, airfield.IcaoEntity, airfield));
			OnResolvedAirfieldsChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Removes all airfields.
		/// </summary>
		public void Clear()
		{
			if (airfields.Count > 0) {
				airfields.Clear();
				OnResolvedAirfieldsChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Adds a weak airfield reference from serialization information.
		/// </summary>
		/// <param name="position">The position of the airfield.</param>
		/// <param name="icao">The ICAO identifier (if any.)</param>
		public void AddAirfieldFromSerialization(EarthPosition position, IcaoEntity icao)
		{
			// References read from serialization have no airfield yet. Marking the cache dirty
			// resolves them on the next read. No event is raised here.
			airfields.Add(new WeakAirfieldReference(position, icao));
			cacheDirty = true;
		}

		/// <summary>
		/// Remove the specified item from the list.
		/// </summary>
		public void RemoveAirfield(Aerodrome airfield)
		{
			bool removed = false;
			// Walks backwards so RemoveAt does not shift entries still to be visited. Every
			// matching entry is removed, not only the first.
			for (int i = airfields.Count - 1; i >= 0; i--)
			{
				WeakAirfieldReference r = airfields[i];
				if (airfield.IcaoEntity != null && r.Icao == airfield.IcaoEntity)
				{
					airfields.RemoveAt(i);
					removed = true;
				}
				else if (Math.Abs(airfield.Position.LatitudeInDegrees - r.Position.LatitudeInDegrees) < 0.1 &&
					Math.Abs(airfield.Position.LongitudeInDegrees - r.Position.LongitudeInDegrees) < 0.1 &&
					GreatCircle.CalculateDistance(airfield.Position, r.Position) <= DISTANCETOLERANCE)
				{
					airfields.RemoveAt(i);
					removed = true;
				}
			}
			if (removed) OnResolvedAirfieldsChanged(EventArgs.Empty);
		}

		/// <summary>
		/// If there's no ICAO identifier, we use this distance tolerance in order to
		/// determine whether two airfields are in fact the same.
		/// </summary>
		private static double DISTANCETOLERANCE = 0.2;
	}
}
