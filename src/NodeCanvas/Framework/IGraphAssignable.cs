namespace NodeCanvas.Framework{
	///Interface for a serializable Node that references a nestedGraph.
	public interface IGraphAssignable
	{
		///The nested grpah of the Node
		Graph nestedGraph {get;set;}
	}
}
