// Stand-in for UnityEngine.DirectorModule: lets the timeline and camera stand-ins reach the graph's internals.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Unity.Timeline")]
[assembly: InternalsVisibleTo("Cinemachine")]
