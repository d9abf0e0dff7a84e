/*
 * Records where a tag's label lands in a formatted result: AddPosition maps each page to its list
 * of bounding boxes, and TryGetTopPosition picks the box with the largest Top on the
 * lowest-indexed page. Two layouts are equal when host and label are equal, whatever positions
 * they hold.
 */
using System;
using System.Collections.Generic;
using Dalronia.Collections;
using Dalronia.Export.Svg;
using Dalronia.Imaging.Metafiles;
namespace Dalronia.Drawing.Destinations {
internal class TagLayout: JumpLabel, IEquatable < TagLayout > {
private readonly FormattedResult host;
private readonly Tag label;
private readonly CountedMap < Page, List < BoundingBox >> positions = new CountedMap < Page, List < BoundingBox >> ();
public TagLayout ( FormattedResult host, Tag label ) {
this.host = host;
this.label = label;
}
public FormattedResult Host {
get {
return host;
}
}
public CountedMap < Page, List < BoundingBox >> Positions {
get {
return positions;
}
}
public Tag Label {
get {
return label;
}
}
public Boolean TryGetTopPosition ( out Page page, out BoundingBox box ) {
page = null;
box = null;
foreach ( var i in positions ) {
// Ties in PageIndex go to the page met later in iteration. Moving to a new page drops the earlier
// page's box, and an empty box list leaves box null while the method still returns true.
if ( page == null || page.PageIndex >= i.Key.PageIndex ) {
if ( page != null ) {
box = null;
}
page = i.Key;
foreach ( var candidate in i.Value ) {
if ( box == null || box.Top < candidate.Top ) {
box = candidate;
}
}
}
}
return page != null;
}
public void AddPosition ( Page page, BoundingBox box ) {
List < BoundingBox > boxes;
if ( !positions.TryGetValue ( page, out boxes ) ) {
positions.Add ( page, boxes = new List < BoundingBox > () );
}
boxes.Add ( box );
}
public Boolean Equals ( TagLayout other ) {
if ( ReferenceEquals(other, null)) {
return false;
}
if ( ReferenceEquals(other, this)) {
return true;
}
return Object.Equals ( host, other.host ) && label.Equals ( other.label );
}
public override Boolean Equals ( Object obj ) {
return Equals ( obj as TagLayout );
}
public override Int32 GetHashCode () {
return EqualityHelper.GetHashCode ( host ) ^ label.GetHashCode ();
}
public override String ToString () {
return label.Name;
}
}
}
