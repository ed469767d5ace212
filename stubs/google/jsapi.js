/* Stand-in for Google's AJAX API loader (www.google.com/jsapi), which can't be had here: the route
   planning page loads it before the Maps API but calls none of it. */
var google = window.google || {};
