/*
 * Keeps, for each container by stringId, one IndexGenerator per cell generator of its metadata.
 * GetOrCreate adds and initialises a missing state. Actualize reshapes a saved generator list to
 * the current cells. Neither raises DataInvalidatedEvent; only Save does.
 */
using System;
using System.Collections.Generic;
using DB.Meta;
using DB.Meta.SmallSerializables;

namespace SaveData
{
	public class ContainerStateSaveData : ISaveData
	{
		[System.Serializable]
		public class ContainerState
		{
			public string stringId;
			public List<IndexGenerator> indexGenerators = new List<IndexGenerator>();
		}

		#region Serialized fields
		public List<ContainerState> states;
		#endregion

		#region Derived members

		public event Action<ISaveData> DataInvalidatedEvent;
		#endregion

		#region Public API

		public ContainerStateSaveData()
		{
			states = new List<ContainerState>();
		}

		public void Save()
		{
			DataInvalidatedEvent?.Invoke(this);
		}
		#endregion

		public static bool Actualize(List<IndexGenerator> indexGenerators, List<GeneratorCell> cellGenerators)
		{
			var result = false;
			// Extra generators are cut from the end, so 3 generators and 2 cells remove the one at
			// index 2.
			if (cellGenerators.Count < indexGenerators.Count)
			{
				result = true;
				indexGenerators.RemoveRange(cellGenerators.Count, indexGenerators.Count - cellGenerators.Count);
			}

			// Missing generators are appended, and every generator, old or new, is passed its
			// cell's items.
			for (int i = 0; i < cellGenerators.Count; i++)
			{
				GeneratorCell cellGenerator = cellGenerators[i];
				IndexGenerator indexGenerator = null;
				if (i >= indexGenerators.Count)
				{
					result = true;
					indexGenerator = new IndexGenerator();
					indexGenerators.Add(indexGenerator);
				}
				else
				{
					indexGenerator = indexGenerators[i];
				}

				var actualized = indexGenerator.ActualizeOrInit(cellGenerator.items);
				// The result is true if anything was trimmed or appended, or if any
				// ActualizeOrInit call reported a change.
				result |= actualized;
			}

			return result;
		}


		public ContainerState GetOrCreate(ContainerMetaMivatro containerMetaMivatro)
		{
			// States are matched by stringId only, and a new state gets one initialised generator
			// per cell.
			var containerState = states.Find(s => s.stringId == containerMetaMivatro.stringId);
			if (containerState == null)
			{
				containerState = new ContainerState();
				states.Add(containerState);
				containerState.stringId = containerMetaMivatro.stringId;
				CreateItemsIndexGenerator(containerMetaMivatro.cellGenerators, containerState.indexGenerators);
			}

			return containerState;
		}

		public static void CreateItemsIndexGenerator(List<GeneratorCell> cells, List<IndexGenerator> destinationList)
		{
			for (int i = 0; i < cells.Count; i++)
			{
				var indexGenerator = new IndexGenerator();
				indexGenerator.Init(cells[i].items);
				destinationList.Add(indexGenerator);
			}
		}
	}
}
