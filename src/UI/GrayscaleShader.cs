using UnityEngine;

namespace MELROREN.UI
{
	/// <summary>
	/// Adapter for the card shader.
	/// </summary>
	public class GrayscaleShader
	{
		/// <summary>
		/// Property IDs are looked up once and shared by all instances, so the shader calls below
		/// do no string lookups.
		/// </summary>
		private static readonly int MainTexProperty = Shader.PropertyToID("_MainTex");
		private static readonly int VStartProperty = Shader.PropertyToID("_vStart");
		private static readonly int VEndProperty = Shader.PropertyToID("_vEnd");
		private static readonly int ProgressProperty = Shader.PropertyToID("_Progress");
		private static readonly int InvertedProperty = Shader.PropertyToID("_Inverted");
		private static readonly int DarkenProperty = Shader.PropertyToID("_Darken");
		private static readonly int WetProperty = Shader.PropertyToID("_Wet");

		/// <summary>
		/// The material is used as given; every setter writes straight to it.
		/// </summary>
		private Material _shader;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:MELROREN.UI.GrayscaleShader"/> class.
		/// </summary>
		/// <param name="shader">Shader.</param>
		public GrayscaleShader(Material shader)
		{
			_shader = shader;
		}

		/// <summary>
		/// Sets the offsets.
		/// </summary>
		/// <param name="spriteSlice">Sprite slice.</param>
		public void SetOffsets(Rect spriteSlice)
		{
			//Convert sprite slice in sprite space into values between 0 and 1 in shader space
			Rect cardRect = Constants.CardSpriteRect;
			// Maps the slice's vertical extent in the sprite to 0 to 1 across the full card sprite
			// height. For example, a slice at y 100, height 200 on a card 400 high gives vStart
			// 0.25 and vEnd 0.75.
			float vStart = spriteSlice.y / cardRect.height;
			float vEnd = (spriteSlice.y + spriteSlice.height) / cardRect.height;
			_shader.SetFloat(VStartProperty, vStart);
			_shader.SetFloat(VEndProperty, vEnd);
		}

		/// <summary>
		/// Sets the texture.
		/// </summary>
		/// <param name="texture">Texture.</param>
		public void SetTexture(Texture texture)
		{
			_shader.SetTexture(MainTexProperty, texture);
		}

		/// <summary>
		/// Sets the progress.
		/// </summary>
		/// <param name="progress">Progress.</param>
		public void SetProgress(float progress)
		{
			_shader.SetFloat(ProgressProperty, progress);
		}

		/// <summary>
		/// Sets the inverted.
		/// </summary>
		/// <param name="inverted">If set to <c>true</c> inverted.</param>
		public void SetInverted(bool inverted)
		{
			// The shader takes these flags as integers: 1 means on and 0 means off.
			_shader.SetInt(InvertedProperty, inverted ? 1 : 0);
		}

		/// <summary>
		/// Sets the darken.
		/// </summary>
		/// <param name="darken">If set to <c>true</c> darken.</param>
		public void SetDarken(bool darken)
		{
			_shader.SetInt(DarkenProperty, darken ? 1 : 0);
		}

		/// <summary>
		/// Sets the wetness.
		/// </summary>
		/// <param name="wetness">Wetness.</param>
		public void SetWetness(float wetness)
		{
			_shader.SetFloat(WetProperty, wetness);
		}
	}
}
