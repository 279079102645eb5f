/*
 * Gives a zone one random generator per purpose (Monte Carlo, chance, complex trap, volume, yield,
 * overlapping contacts), each built lazily on first access. It is built from its own seed or, when
 * the sequence option is not fixed, from a seed drawn from a static generator shared by all
 * instances. Seeds are serialized but the generators and the option are not, so a restored
 * instance keeps the saved seeds but not the option. Any change to the option drops every built
 * generator through ResetAllRNGs, and the next access rebuilds it.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Random;
using Newtonsoft.Json;
using System;

namespace ZenmeTix.Volumetrics.Models
{
	public class ZoneRandom
	{
		/// <summary>
		/// all instances of this class are able to take seeds from this RNG to create their own RNG instances
		/// (if they are chosen to work that way)
		/// </summary>
		static readonly System.Random rng = new System.Random();

		/// <summary>
		/// Draws fresh seeds; during Json.NET deserialization the stored seed values then overwrite
		/// them.
		/// </summary>
		public ZoneRandom() => Initialize();

		RandomNumberSequenceGenerationOptions _RandomNumberSequenceOption;
		[JsonIgnore]
		public RandomNumberSequenceGenerationOptions RandomNumberSequenceOption
		{
			get => _RandomNumberSequenceOption;
			set
			{
				// Setting the same value keeps the existing generators and their positions in
				// their sequences.
				if (_RandomNumberSequenceOption != value)
				{
					_RandomNumberSequenceOption = value;
					ResetAllRNGs();
 				}
			}
		}

		/// <summary>
		/// Changing a seed after its generator is built has no effect until ResetAllRNGs clears
		/// that generator.
		/// </summary>
		public int MonteCarloSimulatorSeed { get; set; }
		public int SharedChanceSeed        { get; set; }
		public int LocalChanceSeed         { get; set; }
		public int ComplexTrapSeed         { get; set; }
		public int ZoneChanceSeed          { get; set; }
		public int YieldSeed               { get; set; }
		public int VolumeSeed              { get; set; }
		public int OverlappingContactsSeed { get; set; }

		[JsonIgnore] System.Random _MonteCarloRNG;
		/// <summary>
		/// Uses the default factory, so this is a plain System.Random rather than a BufferedRandom.
		/// </summary>
		[JsonIgnore] public System.Random MonteCarloRNG =>
			LazyLoadRNG(ref _MonteCarloRNG, MonteCarloSimulatorSeed, RandomNumberSequenceOption);

		[JsonIgnore] BufferedRandom _SharedChanceRNG;
		[JsonIgnore] public BufferedRandom SharedChanceRNG =>
			LazyLoadRNG
			(
				ref _SharedChanceRNG,
				SharedChanceSeed,
				RandomNumberSequenceOption,
				i => new BufferedRandom(new System.Random(i))
			);

		[JsonIgnore] BufferedRandom _LocalChanceRNG;
		[JsonIgnore] public BufferedRandom LocalChanceRNG =>
			LazyLoadRNG
			(
				ref _LocalChanceRNG,
				LocalChanceSeed,
				RandomNumberSequenceOption,
				i => new BufferedRandom(new System.Random(i))
			);

		[JsonIgnore] BufferedRandom _ZoneChanceRNG;
		[JsonIgnore] public BufferedRandom ZoneChanceRNG =>
			LazyLoadRNG
			(
				ref _ZoneChanceRNG,
				ZoneChanceSeed,
				RandomNumberSequenceOption,
				i => new BufferedRandom(new System.Random(i))
			);

		[JsonIgnore] BufferedRandom _ComplexTrapRNG;
		[JsonIgnore] public BufferedRandom ComplexTrapRNG =>
			LazyLoadRNG
			(
				ref _ComplexTrapRNG,
				ComplexTrapSeed,
				RandomNumberSequenceOption,
				i => new BufferedRandom(new System.Random(i))
			);

		[JsonIgnore] BufferedRandom _VolumeRNG;
		[JsonIgnore] public BufferedRandom VolumeRNG =>
			LazyLoadRNG
			(
				ref _VolumeRNG,
				VolumeSeed,
				RandomNumberSequenceOption,
				i => new BufferedRandom(new System.Random(i))
			);

		[JsonIgnore] BufferedRandom _YieldRNG;
		[JsonIgnore] public BufferedRandom YieldRNG =>
			LazyLoadRNG
			(
				ref _YieldRNG,
				YieldSeed,
				RandomNumberSequenceOption,
				i => new BufferedRandom(new System.Random(i))
			);

		[JsonIgnore] BufferedRandom _OverlappingContactsRNG;
		[JsonIgnore] public BufferedRandom OverlappingContactsRNG =>
			LazyLoadRNG
			(
				ref _OverlappingContactsRNG,
				OverlappingContactsSeed,
				RandomNumberSequenceOption,
				i => new BufferedRandom(new System.Random(i))
			);

		public ZoneRandom Initialize()
		{
			// Each seed lies in [-10000, 9999], since the upper bound of Next is exclusive.
			MonteCarloSimulatorSeed = rng.Next(-10000, 10000);
			SharedChanceSeed        = rng.Next(-10000, 10000);
			LocalChanceSeed         = rng.Next(-10000, 10000);
			ComplexTrapSeed         = rng.Next(-10000, 10000);
			ZoneChanceSeed          = rng.Next(-10000, 10000);
			YieldSeed               = rng.Next(-10000, 10000);
			VolumeSeed              = rng.Next(-10000, 10000);
			OverlappingContactsSeed = rng.Next(-10000, 10000);
			return this;
		}

		public void ResetAllRNGs()
		{
			// Only the cached generators are cleared; seeds and the option stay, so fixed
			// sequences restart from their beginning on the next access.
			_MonteCarloRNG          = default;
			_SharedChanceRNG        = default;
			_LocalChanceRNG         = default;
			_ComplexTrapRNG         = default;
			_ZoneChanceRNG          = default;
			_YieldRNG               = default;
			_VolumeRNG              = default;
			_OverlappingContactsRNG = default;
		}

		/// <summary>
		/// Only the local chance, shared chance, complex trap and overlapping contacts generators
		/// are buffered; reading them here also builds any that do not exist yet.
		/// </summary>
		public void StartBuffering()
		{
			LocalChanceRNG.StartBuffering();
			SharedChanceRNG.StartBuffering();
			ComplexTrapRNG.StartBuffering();
			OverlappingContactsRNG.StartBuffering();
		}

		public void ReturnBuffered()
		{
			// A generator is asked to return its buffer only when its BufferCount is above zero.
			if (LocalChanceRNG        .BufferCount > 0) LocalChanceRNG        .ReturnBuffered();
			if (SharedChanceRNG       .BufferCount > 0) SharedChanceRNG       .ReturnBuffered();
			if (ComplexTrapRNG        .BufferCount > 0) ComplexTrapRNG        .ReturnBuffered();
			if (OverlappingContactsRNG.BufferCount > 0) OverlappingContactsRNG.ReturnBuffered();
		}

		T LazyLoadRNG<T>
		(
			ref T rng,
			int seed,
			RandomNumberSequenceGenerationOptions rngSequenceOption = RandomNumberSequenceGenerationOptions.UseFixedSequence,
			Func<int, T> rngFactory = default
		)
		where T : System.Random
		{
			// A built generator is reused whatever seed or option is passed now.
			if (rng != default) return rng;
			// The cast in the default factory succeeds only when T is System.Random itself, which
			// is the only case in this class that is called without a factory.
			Func<int, T> defaultFactory = i => (T)new System.Random(i);
			rngFactory = rngFactory ?? defaultFactory;
			// For a non-fixed option, the seed is drawn from the shared generator, so generators
			// built one after another still get different seeds.
			rng = rngSequenceOption == RandomNumberSequenceGenerationOptions.UseFixedSequence
				? rngFactory(seed)
				: rngFactory(ZoneRandom.rng.Next());
			return rng;
		}
	}
}
