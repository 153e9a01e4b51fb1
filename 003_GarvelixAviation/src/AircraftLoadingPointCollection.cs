using System;
using System.Collections.ObjectModel;

namespace Garvelix.Aviation;

/// <summary>
/// Represents a collection of aircraft loading points.
/// </summary>
/// <remarks>
/// This collection notifies the owner aircraft of weight and balance changes, so any payload and CG displays can take this into account.
/// </remarks>
public class AircraftLoadingPointCollection : Collection<LoadingPointBase> {

	/// <summary>
	/// Gets a particular loading point by its name (case-insensitive).
	/// </summary>
	public LoadingPointBase? Find(string name) {
		// Returns the first match, so with names differing only in case the earliest one wins;
		// null when none matches.
		foreach (LoadingPointBase lp in this) {
			if (StringComparer.InvariantCultureIgnoreCase.Compare(name, lp.Name) == 0)
				return lp;
		}
		return null;
	}

	// The owning aircraft, notified whenever the collection changes.
	Aircraft owner;

	internal AircraftLoadingPointCollection(Aircraft owner) => this.owner = owner;

	void OnCollectionChanged() => owner.NotifyWeightBalanceChanged();

	/// <summary>
	/// Each point's back-reference is cleared before the items are dropped, so no removed point
	/// still points at this aircraft.
	/// </summary>
	protected override void ClearItems() {
		foreach (LoadingPointBase lp in this)
			lp.Aircraft = null;
		base.ClearItems();
		OnCollectionChanged();
	}

	/// <summary>
	/// The owner is set after insertion, so the weight and balance notification sees the new point
	/// attached.
	/// </summary>
	protected override void InsertItem(int index, LoadingPointBase item) {
		base.InsertItem(index, item);
		item.Aircraft = owner;
		OnCollectionChanged();
	}

	/// <summary>
	/// The item is fetched before removal because the index no longer refers to it afterwards.
	/// </summary>
	protected override void RemoveItem(int index) {
		LoadingPointBase lp = this[index];
		base.RemoveItem(index);
		lp.Aircraft = null;
		OnCollectionChanged();
	}

	/// <summary>
	/// The replaced point is detached and the new point attached to the owner.
	/// </summary>
	protected override void SetItem(int index, LoadingPointBase item) {
		LoadingPointBase old = this[index];
		base.SetItem(index, item);
		old.Aircraft = null;
		item.Aircraft = owner;
		OnCollectionChanged();
	}
}
