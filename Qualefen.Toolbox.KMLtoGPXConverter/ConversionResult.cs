/*
 * Outcome of a conversion: GPX written, or too few parsed locations.
 */
namespace Qualefen.Toolbox.KMLtoGPXConverter {
	public enum ConversionResult {
		Success,
		TooFewLocations
		}
	}
