namespace Garvelix.PelroZo.Briefing {
	using System;
	using System.Collections.Generic;
	using System.IO;

	using Garvelix.Aviation;
	using Garvelix.Aviation.Managers;
	using Garvelix.Aviation.Weather;
	using Garvelix.Mapping;

	/// <summary>
	/// A class which manages a cache of metar and/or Taf
	/// </summary>
	internal class TafMetarContainer {
		private Dictionary<IcaoEntity, Metar> metarCache;
		private Dictionary<IcaoEntity, Taf> tafCache;
		private IndependentTimer refreshTimer;

		public event EventHandler MetarCacheChanged;
		public event EventHandler TafCacheChanged;
		public event EventHandler<MetarChangesEventArgs> MetarAdded;
		public event EventHandler<TafAddedEventArgs> TafAdded;
		private DateTime lastRefreshTime = DateTime.UtcNow;
		private object sync = new object();

		public TafMetarContainer() {
			this.metarCache = new Dictionary<IcaoEntity,Metar>();
			this.tafCache = new Dictionary<IcaoEntity, Taf>();
			this.refreshTimer = new IndependentTimer(TimeSpan.FromSeconds(60));
			this.refreshTimer.Tick += new EventHandler(OnRefreshTimerTick);
			this.refreshTimer.Start();
		}

		protected virtual void OnMetarAdded(MetarChangesEventArgs e) {
			if(this.MetarAdded != null) {
				MetarAdded(this, e);
			}
		}

		protected virtual void OnTafAdded(TafAddedEventArgs e) {
			if(this.TafAdded != null) {
				TafAdded(this, e);
			}
		}

		/// <summary>
		/// Given an aerodrome, find the best Taf for the aerodrome. This search not only checks the supplied airfield but
		/// also any nearby airfields.
		/// </summary>
		/// <param name="airfield">The aerodrome to search for</param>
		/// <param name="aerodromeManager">An aerodrome manager used to search for nearby airfields, for the purposes of finding the Taf with the highest accuracy</param>
		/// <returns>A Taf which can be used for the given airfield, or <c>null</c> if no match could be determined.</returns>
		public Taf FindBestTaf(Aerodrome airfield, AerodromeManager aerodromeManager) {
			// The airfield's own TAF is tried first, then the closest cached one among airfields
			// within 20 of its position.
			Taf taf = (airfield.IcaoEntity != null) ? this.GetCachedTaf(airfield.IcaoEntity) : null;
			if(taf == null) {
				List<Aerodrome> nearestAirfields = new List<Aerodrome>(aerodromeManager.FindWithin(airfield.Position, 20));
				// Sorted by great-circle distance, so the first hit is the nearest airfield that
				// has a cached TAF.
				nearestAirfields.Sort((Aerodrome s1, Aerodrome s2) => GreatCircle.CalculateDistance(s1.Position, airfield.Position).CompareTo(GreatCircle.CalculateDistance(s2.Position, airfield.Position)));
				foreach(Aerodrome ad in nearestAirfields) {
					if(ad.IcaoEntity != null) {
						taf = this.GetCachedTaf(ad.IcaoEntity);
						if(taf != null) {
							break;
						}
					}
				}
			}
			return taf;
		}

		/// <summary>
		/// Given an aerodrome, find the best Metar for the aerodrome. This search not only checks the supplied airfield but
		/// also any nearby airfields.
		/// </summary>
		/// <param name="airfield">The aerodrome to search for</param>
		/// <param name="aerodromeManager">An aerodrome manager used to search for nearby airfields, for the purposes of finding the Metar with the highest accuracy</param>
		/// <returns>A Metar which can be used for the given airfield, or <c>null</c> if no match could be determined.</returns>
		public Metar FindBestMetar(Aerodrome airfield, AerodromeManager aerodromeManager) {
			Metar metar = (airfield.IcaoEntity != null) ? this.GetCachedMetar(airfield.IcaoEntity) : null;
			if(metar == null) {
				// The predicate makes FindNearest skip airfields without a cached METAR, so the
				// lookup below should find one.
				Aerodrome nearestAirfield = aerodromeManager.FindNearest(airfield.Position, 20, delegate(Aerodrome a) {
					return (a.IcaoEntity != null && this.GetCachedMetar(a.IcaoEntity) != null);
				});
				if(nearestAirfield != null) {
					metar = this.GetCachedMetar(nearestAirfield.IcaoEntity);
					if(metar != null) {
						// Limit to one hour old...
						if(metar.Observed < DateTime.UtcNow.AddMinutes(-65)) {
							metar = null;
						}
					}
				}
			}
			return metar;
		}

		public void Merge(TafMetarPackage package) {
			bool tafChanged = false;
			bool metarChanged = false;

			List<MetarChange> metarChanges = new List<MetarChange>();
			List<Taf> tafAdded = new List<Taf>();

			lock(this.sync) {
				// Null entries record that a station has no report; a later report for it still
				// replaces the null in the loops below.
				foreach(IcaoEntity entity in package.NullMetar) {
					Metar previousMetar;

					if(this.metarCache.TryGetValue(entity, out previousMetar) && previousMetar != null) {
						metarChanged = true;
					}

					this.metarCache[entity] = null;
				}
				foreach(IcaoEntity entity in package.NullTaf) {
					Taf previousTaf;

					if(this.tafCache.TryGetValue(entity, out previousTaf) && previousTaf != null) {
						tafChanged = true;
					}

					this.tafCache[entity] = null;
				}
				foreach(Metar metar in package.Metar) {
					if(!metar.ShouldDiscard()) {
						Metar previousMetar;

						// Only a strictly newer observation replaces the cached one, so an equal
						// or older duplicate is ignored and raises no event.
						if(!this.metarCache.TryGetValue(metar.Entity, out previousMetar) || previousMetar == null || previousMetar.Observed < metar.Observed) {
							metarChanged = true;
							this.metarCache[metar.Entity] = metar;

							metarChanges.Add(new MetarChange(metar.Entity, previousMetar, metar));
						}
					}
				}
				foreach(Taf taf in package.Taf) {
					if(!taf.ShouldDiscard()) {
						Taf previousTaf;

						if(!this.tafCache.TryGetValue(taf.Entity, out previousTaf) || previousTaf == null || previousTaf.Forecast < taf.Forecast) {
							tafChanged = true;

							this.tafCache[taf.Entity] = taf;

							tafAdded.Add(taf);
						}
					}
				}
			}

			// Events are raised after the lock is released so handlers can call back into the
			// cache without deadlocking.
			if(tafChanged) {
				this.OnTafCacheChanged(EventArgs.Empty);
			}

			if (tafAdded.Count != 0)
				OnTafAdded(new TafAddedEventArgs(tafAdded));

			if(metarChanged) {
				this.OnMetarCacheChanged(EventArgs.Empty);
			}

			if (metarChanges.Count != 0)
				OnMetarAdded(new MetarChangesEventArgs(metarChanges));
		}

		public TafMetarPackage SerializeToPackage() {
			TafMetarPackage package = new TafMetarPackage();
			lock(this.sync) {
				foreach(KeyValuePair<IcaoEntity, Metar> pair in this.metarCache) {
					// Null markers are written as well, so a reloaded package restores the "no
					// report" state.
					if(pair.Value == null) {
						package.NullMetar.Add(pair.Key);
					} else {
						package.Metar.Add(pair.Value);
					}
				}
				foreach(KeyValuePair<IcaoEntity, Taf> pair in this.tafCache) {
					if(pair.Value == null) {
						package.NullTaf.Add(pair.Key);
					} else {
						package.Taf.Add(pair.Value);
					}
				}
			}
			return package;
		}

		public void SerializeToFile(string path) {
			using(Stream stream = new FileStream(path, FileMode.Create, FileAccess.Write)) {
				this.SerializeToPackage().Serialize(stream);
			}
		}

		private void OnRefreshTimerTick(object sender, EventArgs e) {
			// The timer ticks every minute, but stale entries are purged only when more than 5
			// minutes have passed since the last purge.
			if(DateTime.UtcNow > this.lastRefreshTime.AddMinutes(5)) {
				// Remove staled Tafs and Metars...
				this.lastRefreshTime = DateTime.UtcNow;
				this.RemoveStale();
			}
		}

		private void RemoveStale() {
			bool metarChanged = false;
			bool tafChanged = false;
			lock(this.sync) {
				// Keys are copied first because removing entries while enumerating the dictionary
				// would throw.
				IcaoEntity[] keys = new IcaoEntity[this.metarCache.Count];
				this.metarCache.Keys.CopyTo(keys, 0);
				foreach(IcaoEntity entity in keys) {
					Metar existingMetar;
					// Null markers are never treated as stale, so they stay until a real report
					// replaces them.
					if(this.metarCache.TryGetValue(entity, out existingMetar) && existingMetar != null && existingMetar.ShouldDiscard()) {
						this.metarCache.Remove(entity);
						metarChanged = true;
					}
				}

				keys = new IcaoEntity[this.tafCache.Count];
				this.tafCache.Keys.CopyTo(keys, 0);
				foreach(IcaoEntity entity in keys) {
					Taf existingTaf;
					if(this.tafCache.TryGetValue(entity, out existingTaf) && existingTaf != null && existingTaf.ShouldDiscard()) {
						this.tafCache.Remove(entity);
						tafChanged = true;
					}
				}
			}
			if(metarChanged) {
				this.OnMetarCacheChanged(EventArgs.Empty);
			}
			if(tafChanged) {
				this.OnTafCacheChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets a collection of all Metar contained in this cache
		/// </summary>
		public IEnumerable<Metar> AllCachedMetars {
			// Enumerates a copy taken under the lock, so a Merge or RemoveStale running during
			// enumeration does not affect it.
			get {
				List<KeyValuePair<IcaoEntity, Metar>> metarPairs;
				lock(this.sync) {
					metarPairs = new List<KeyValuePair<IcaoEntity, Metar>>(this.metarCache);
				}
				foreach(KeyValuePair<IcaoEntity, Metar> metarPair in metarPairs) {
					if(metarPair.Value != null) {
						yield return metarPair.Value;
					}
				}
			}
		}

		/// <summary>
		/// Gets a collection of all Taf contained in this cache
		/// </summary>
		public IEnumerable<Taf> AllCachedTafs {
			get {
				List<KeyValuePair<IcaoEntity, Taf>> tafPairs;
				lock(this.sync) {
					tafPairs = new List<KeyValuePair<IcaoEntity, Taf>>(this.tafCache);
				}
				foreach(KeyValuePair<IcaoEntity, Taf> tafPair in tafPairs) {
					if(tafPair.Value != null) {
						yield return tafPair.Value;
					}
				}
			}
		}

		/// <summary>
		/// Gets a cached Taf, which represents the weather "now" for the given entity
		/// </summary>
		/// <param name="entity">The entity to search for</param>
		/// <returns>A <see cref="Taf"/> object, or <c>null</c> if the cached entity does not exist.</returns>
		public Taf GetCachedTaf(IcaoEntity entity) {
			if (entity == null) throw new ArgumentNullException("entity");
			// The LECU lookup is redirected to LEVS, so both return LEVS's report.
			if (entity.Identifier == "LECU")
				// Newer MM descriptor did not have METARs/TAFs from Catalunya, get them somewhere else
				entity = IcaoEntity.GetIcaoEntity("LEVS");
			lock(this.sync) {
				Taf taf;
				if(this.tafCache.TryGetValue(entity, out taf)) {
					return taf;
				}
				return null;
			}
		}

		/// <summary>
		/// Gets a cached Metar, which represents the weather "now" for the given entity
		/// </summary>
		/// <param name="entity">The entity to search for</param>
		/// <returns>A <see cref="Metar"/> object, or <c>null</c> if the cached entity does not exist.</returns>
		public Metar GetCachedMetar(IcaoEntity entity) {
			if(entity == null) throw new ArgumentNullException("entity");
			if(entity.Identifier == "LECU")
				// Newer MM descriptor did not have METARs/TAFs from Catalunya, get them somewhere else
				entity = IcaoEntity.GetIcaoEntity("LEVS");
			lock(this.sync) {
				try {
					Metar metar;
					if(this.metarCache.TryGetValue(entity, out metar)) {
						return metar;
					}
					return null;
				} catch(Exception ex) {
					throw new Exception("Getting Metar for " + entity.Identifier, ex);
				}
			}
		}

		protected void OnTafCacheChanged(EventArgs e) {
			if(this.TafCacheChanged != null) {
				this.TafCacheChanged(this, e);
			}
		}

		protected void OnMetarCacheChanged(EventArgs e) {
			if(this.MetarCacheChanged != null) {
				this.MetarCacheChanged(this, e);
			}
		}
	}
}
