// The tests call the internal classes of the part (VolumeCutter's texture, the colour mapping function, the stereo renderers).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Fennonia.Tests")]
