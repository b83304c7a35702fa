/*
 * Keeps the process-wide DTO version table and feature flags. The static constructor seeds
 * versions from DtoVersion attributes in this assembly; UpdateFeaturesList overlays a FeaturesList
 * and swaps in new dictionaries; the getters return whichever dictionaries are current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using VelbeRa.Fennofen.Dto.Attributes;
using VelbeRa.Fennofen.Dto.Features;
using VelbeRa.Fennofen.Dto.Processing;

namespace VelbeRa.Fennofen.Dto
{
	public class DtoConfigurator
	{
		#region Internal Constants

		internal const string Version = "v";
		internal const string TypeProperty = "$type";

		#endregion Internal Constants

		#region Private Fields

		/// <summary>
		/// Empty until UpdateFeaturesList runs.
		/// </summary>
		private static Dictionary<Features.Features, Feature> _features = new Dictionary<Features.Features, Feature>();

		private static Dictionary<string, int> _dtoVersions;

		#endregion Private Fields

		#region Public Properties

		public static IDtoConverter DtoConverter { get; }

		#endregion Public Properties

		#region Constructors

		static DtoConfigurator()
		{
			DtoConverter = new DtoConverter();

			_dtoVersions = new Dictionary<string, int>();

			var dtoTypes = typeof(DtoConverter).GetTypeInfo().Assembly.DefinedTypes.ToList();

			foreach (var dtoType in dtoTypes)
			{
				//Check the current DTO class/interface for the Version Attribute.
				var dtoInfo = dtoType.GetCustomAttribute<DtoVersionAttribute>();

				if (dtoInfo != null)
				{
					// Keys by the type named in the attribute and keeps the highest version, so
					// versions 1 and 2 for one type leave 2 in any scan order.
					if (_dtoVersions.TryGetValue(dtoInfo.DtoType.FullName, out var nmbr))
					{
						_dtoVersions[dtoInfo.DtoType.FullName] = Math.Max(dtoInfo.Version, nmbr);
					}
					else
					{
						_dtoVersions[dtoInfo.DtoType.FullName] = dtoInfo.Version;
					}
				}
			}
		}

		#endregion Constructors

		#region Public Methods

		public static void UpdateFeaturesList (FeaturesList list)
		{
			var featuresDictornary = new Dictionary<Features.Features, Feature>();
			foreach (var item in list.Features)
			{
				featuresDictornary[item.FeatureName] = item;
			}

			// Incoming values override the copied current table: a local 4 with an incoming 3
			// gives 3, and new names are added.
			var dtosVersions = _dtoVersions
				.ToDictionary(v => v.Key, v => v.Value);
			foreach (var item in list.DtoVersions)
			{
				dtosVersions[item.Key] = item.Value;
			}

			// Both dictionaries are complete before their references are swapped, so readers never
			// see a half-filled one.
			Interlocked.Exchange(ref _features, featuresDictornary);
			Interlocked.Exchange(ref _dtoVersions, dtosVersions);
		}

		internal static Dictionary<Features.Features, Feature> GetFeatures()
		{
			return _features;
		}

		internal static Dictionary<string, int> GetDtos()
		{
			return _dtoVersions;
		}

		/// <summary>
		/// Returns the live version table, not a copy.
		/// </summary>
		public static FeaturesList GetConfiguration()
		{
			var list = new FeaturesList
			{
				DtoVersions = _dtoVersions
			};
			return list;
		}

		#endregion Public Methods
	}
}
