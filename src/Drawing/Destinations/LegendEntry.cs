/*
 * Holds an immutable legend entry: title, style, color, visibility flag, host result and marker
 * are fixed at construction, and a child object collection is bound to the same render context.
 * Identity is an id drawn from the context's revision counter, so equality and hashing use that id
 * rather than any field values.
 */
using System;
using Dalronia.Drawing.Colors;
using Dalronia.Export.Svg;
using Dalronia.Pdf.OptionalContent.Collections;
using Dalronia.Imaging.Metafiles;
namespace Dalronia.Drawing.Destinations {
internal class LegendEntry: IEquatable < LegendEntry > {
private readonly JumpNodeBase marker;
private readonly ObjectCollection entries;
private readonly Boolean isVisible;
private readonly String title;
private readonly Color2 color;
private readonly BookmarkStyle style;
private readonly FormattedResult host;
private readonly Int32 id;
public LegendEntry ( String title, BookmarkStyle style, Color2 color, FormattedResult host, JumpNodeBase marker, Boolean isVisible, RenderContext context ) {
this.title = title;
this.color = color;
this.style = style;
this.host = host;
this.marker = marker;
this.isVisible = isVisible;
// Post-increment takes the current revision and advances it, so entries built from one context get
// distinct ids, while entries from different contexts can share an id.
id = context.Revision++;
entries = new ObjectCollection ( context );
}
public String Title {
get {
return title;
}
}
public Color2 Color {
get {
return color;
}
}
public BookmarkStyle Style {
get {
return style;
}
}
public Boolean IsVisible {
get {
return isVisible;
}
}
public JumpNodeBase Marker {
get {
return marker;
}
}
public ObjectCollection Entries {
get {
return entries;
}
}
public FormattedResult Host {
get {
return host;
}
}
public Boolean Equals ( LegendEntry other ) {
if ( ReferenceEquals(other, null)) {
return false;
}
return id == other.id;
}
public override Boolean Equals ( Object obj ) {
return Equals ( obj as LegendEntry );
}
public override Int32 GetHashCode () {
return id;
}
public override String ToString () {
return title;
}
}
}
