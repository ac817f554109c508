// Stand-in for Unity's Post-Processing Stack v2 (UnityEngine.Rendering.PostProcessing): volumes, profiles and the
// effect settings the game switches (ColorGrading, Bloom, DepthOfField); values are kept, nothing is drawn.
// A volume's profile (no asset data here) is a blank one holding each of these effects, switched off.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
	[Serializable]
	public class ParameterOverride<T>
	{
		public T value;
	}

	[Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }
	[Serializable] public sealed class FloatParameter : ParameterOverride<float> { }

	public class PostProcessEffectSettings : ScriptableObject
	{
		public bool active = true;
		public BoolParameter enabled = new BoolParameter();
	}

	public sealed class ColorGrading : PostProcessEffectSettings
	{
		public FloatParameter saturation = new FloatParameter();
	}

	public sealed class Bloom : PostProcessEffectSettings { }
	public sealed class DepthOfField : PostProcessEffectSettings { }

	public sealed class PostProcessProfile : ScriptableObject
	{
		public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

		public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
		{
			outSetting = settings.Find(s => s is T) as T;
			return outSetting != null;
		}
	}

	public sealed class PostProcessVolume : MonoBehaviour
	{
		PostProcessProfile _profile;

		/// <summary>This volume's own profile, made on first use.</summary>
		public PostProcessProfile profile
		{
			get
			{
				if (_profile != null) return _profile;
				_profile = ScriptableObject.CreateInstance<PostProcessProfile>();
				foreach (var type in new[] { typeof(ColorGrading), typeof(Bloom), typeof(DepthOfField) })
				{
					var effect = (PostProcessEffectSettings)ScriptableObject.CreateInstance(type);
					effect.active = false;
					_profile.settings.Add(effect);
				}
				return _profile;
			}
		}
	}
}
