/*
 * Serializable data for one track's racing lines. It stores the raw recorded nodes and three
 * computed lines, each made of nodes and sectors, and is identified by a Guid. Static helpers give
 * the storage folder and check whether a line has any data.
 */
namespace MELDENEX
{

	using System;
	using UnityEngine;
	using System.Collections.Generic;
	using System.IO;

	[Serializable]
	public class RacingLinesModel : IModel {

		[Serializable]
		public class OptimizationOutput
		{
			public List<RacingLineNode> m_nodes; // AI RACING LINE STUFF
			public List<TrackSector> m_sectors; // ONLY USED TO CALCULATE BRAKING AREAS
		}

		public Guid m_id;
		public List<RacingLineNode> m_rawNodes;

		public OptimizationOutput m_centeredLine = new OptimizationOutput( );
		public OptimizationOutput m_optimizedLine = new OptimizationOutput( );
		public OptimizationOutput m_shortestLine = new OptimizationOutput( );



		/// <summary>
		/// Storage folder named Model under Unity's persistent data path.
		/// </summary>
		public static string DB_DIR {
			get {
				return Path.Combine( Application.persistentDataPath, "Model");
			}
		}

		public string id {
			get {
				return m_id.ToString( );
			}
		}

		/// <summary>
		/// An empty list counts as null, so callers treat a line with no nodes as missing.
		/// </summary>
		public static bool IsNull( List<RacingLineNode> nodes) {
			return nodes == null || nodes.Count == 0;
		}

		/// <summary>
		/// An output counts as missing when it is null or has no nodes, whatever its sectors hold.
		/// </summary>
		public static bool IsNull( OptimizationOutput output) {
			return output == null || IsNull( output.m_nodes);
		}
	}

}
