/*
 * Plain data shapes for saving a project: graphic blocks with position, scale, prefab name and
 * stored values; links between slots of those blocks; and a procedure variant that carries an id.
 * The two comparers sort blocks and links in ascending order of orderIdentifier, so saved lists
 * can be put back into that order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TORDAZA;
using Shapes2D;

namespace Game {

	[System.Serializable]
	public class SerializedBlock {
		public SerializableVector2 position;
		public SerializableVector3 localScale;
		public string prefabName;
    public int orderIdentifier; // Per sortare
    public object[] parameters;
		public override string ToString() {
			return "BLOCK " + prefabName;
		}
	}

	[System.Serializable]
	public class SerializedLink {
		public int slotIndex1;
		public int slotParent1;
		public int slotIndex2;
		public int slotParent2;
    public int orderIdentifier; // Per sortare
		public override string ToString() {
			// slotParent1 and slotParent2 are used as indexes into the grid's block list.
			return "LINK from " + BlockGrid.instance.blockList[slotParent1].prefabName + " to " + BlockGrid.instance.blockList[slotParent2].prefabName;
		}
	}

	[System.Serializable]
	public class SerializableProject {
		public List<SerializedBlock> blocks = new List<SerializedBlock>();
		public List<SerializedLink> links = new List<SerializedLink>();
		public object[] data;
	}

	[System.Serializable]
	public class SerializedProcedure : SerializableProject {
		public int id_procedure;
	}

  // Per ordinare i link (logiche)
	public class LComparer : IComparer<SerializedLink> {
		/**
		* -1: il primo è prima
		* 1: la seconda è prima
		* 0: stabilità
		* */
		public int Compare(SerializedLink x, SerializedLink y) {
			// Equal identifiers compare as 0, which leaves their relative order to the sort.
			if (x.orderIdentifier < y.orderIdentifier)
				return -1;
			else if (x.orderIdentifier > y.orderIdentifier)
				return 1;
			else
				return 0;
		}
	}

  // Per ordinare i blocchi (grafiche)
	public class BComparer : IComparer<SerializedBlock> {
		/**
		* -1: il primo è prima
		* 1: la seconda è prima
		* 0: stabilità
		* */
		public int Compare(SerializedBlock x, SerializedBlock y) {
			// Same ascending rule as for links.
			if (x.orderIdentifier < y.orderIdentifier)
				return -1;
			else if (x.orderIdentifier > y.orderIdentifier)
				return 1;
			else
				return 0;
		}
	}
}
