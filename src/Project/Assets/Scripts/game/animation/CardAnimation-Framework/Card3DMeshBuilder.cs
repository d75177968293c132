using UnityEngine;
using System.Collections.Generic;
using AlraVex;
using System;

namespace Jalbelio.CardAnimations {
	/// <summary>
	/// Scriptable to build card mesh from raw data
	/// </summary>
	[System.Serializable]
	public class Card3DMeshBuilder : ScriptableObject {

		/// <summary>
		/// The card scale, should be .724x1 to match other card graphical objects.
		/// </summary>
		public Vector3 cardScale;
		public Vector3 cardNumberRelativeSize;
		/// <summary>
		/// The mesh data we generate from the Texture Packer file.
		///	It's in Dictionary type, i store it as list to enable serialization
		/// </summary>
		[SerializeField]
		private List<Card3DMeshData> meshDataRaw = new List<Card3DMeshData>();

		/// <summary>
		/// Builds a new dictionary from the list on every access, so cache the result inside loops.
		/// A duplicate name in meshDataRaw makes Add throw ArgumentException.
		/// </summary>
		public Dictionary<string, Vector4> meshData  {
			get {
				var dataDic = new Dictionary<string, Vector4>();
				foreach (var d in meshDataRaw) 
					dataDic.Add(d.name, d.values);

				return dataDic;
			}
		}


		/// <summary>
		/// The name is the lower-cased suit text. Only jack, queen and king append their
		/// upper-cased value text, so every other value of a suit gets the same name.
		/// </summary>
		public string GetMeshNameForCard(CardSuit suit, CardValue value) 
		{

			var cardName = CardDebug.CardSuitVerbose[suit].ToLower();

			switch (value) {
			case CardValue.JACK:
				cardName += CardDebug.CardValueText[CardValue.JACK].ToUpper();
				break;
			case CardValue.QUEEN:
				cardName += CardDebug.CardValueText[CardValue.QUEEN].ToUpper();
				break;
			case CardValue.KING:
				cardName += CardDebug.CardValueText[CardValue.KING].ToUpper();
				break;
			}

			return cardName;

		}

		/// <summary>
		/// Only the king gets a suffix. Jack and queen share the plain suit name here.
		/// </summary>
		public string GetMeshNameForCardExceptKing(CardSuit suit, CardValue value) 
		{

			var cardName = CardDebug.CardSuitVerbose[suit].ToLower();

			switch (value) {
			case CardValue.KING:
				cardName += CardDebug.CardValueText[value].ToUpper();
				break;
			}

			return cardName;
		}

		/// <summary>
		/// Generates the quad mesh.
		/// </summary>
		/// <param name="bottomLeft">Bottom left.</param>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		public Mesh GenerateQuadMesh(string meshName, Vector2 bottomLeft, float width, float height) {

			// The quad is always 1 unit tall and its width follows the aspect ratio. For example,
			// width 0.2 and height 0.4 give x from -0.25 to 0.25 and y from -0.5 to 0.5. A height
			// of 0 yields non-finite vertices.
			var widthHeighRatio = width / height;

			Mesh mesh = new Mesh ();
			mesh.name = meshName;

			Vector3[] vertices = {
				new Vector3(-widthHeighRatio/2, 0.5f, 0f),
				new Vector3(widthHeighRatio/2, 0.5f, 0f),
				new Vector3(-widthHeighRatio/2, -0.5f, 0f),
				new Vector3(widthHeighRatio/2, -0.5f, 0f),
			};

			// UVs span from bottomLeft to bottomLeft plus (width, height), so width and height are
			// in texture (UV) units.
			Vector2[] uv = {
				new Vector2(bottomLeft.x, bottomLeft.y + height),
				new Vector2(bottomLeft.x + width, bottomLeft.y + height),
				new Vector2(bottomLeft.x, bottomLeft.y),
				new Vector2(bottomLeft.x + width, bottomLeft.y),
			};

			// Vertices run top-left, top-right, bottom-left, bottom-right. Both triangles are
			// wound clockwise as seen from negative z, which Unity renders as the front face.
			int[] triangles = {
				0, 1, 2, 
				1, 3, 2
			};

		
			mesh.vertices = vertices;
			mesh.uv = uv;
			mesh.triangles = triangles;

			return mesh;
		}

		public void ClearData() {
			meshDataRaw.Clear();
		}

		public void AddData(string name, Vector4 values) {
			meshDataRaw.Add (new Card3DMeshData(name, values));
		}

		/// <summary>
		/// Get the data of a given mesh name
		/// </summary>
		/// <returns>The mesh data.</returns>
		/// <param name="name">Name.</param>
		public Vector4 GetMeshData(string name) {
			// The first match wins. An unknown name returns Vector4.zero, which cannot be told
			// apart from stored zeros.
			foreach (var m in meshDataRaw) {
				if (m.name == name)
					return m.values;
			}
			return Vector4.zero;
		}

		/// <summary>
		/// Card3D mesh data. It contains the name and x,y,width,height of a card front face in texture
		/// </summary>
		[System.Serializable]
		public class Card3DMeshData {
			public string name;
			public Vector4 values;

			/// <summary>
			/// Initializes a new instance of the class.
			/// </summary>
			/// <param name="name">Name.</param>
			/// <param name="values">Values.</param>
			public Card3DMeshData(string name, Vector4 values) {
				this.name = name;
				this.values = values;
			}
		}
	}
}
