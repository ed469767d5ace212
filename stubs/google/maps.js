/* Stand-in for the Google Maps API v2 (maps.google.com/maps?file=api&v=2), which can't be had here:
   only the members that Forms/RoutePlanning.aspx calls. A route is the straight (haversine) line from
   each waypoint to the next, driven at SPEED_KMH; its texts are shaped as the real service gives them.
   A waypoint outside latitude -90..90 or longitude -180..180 fails the route. */
var SPEED_KMH = 30;

function GLatLng(lat, lng) { this.latitude = lat; this.longitude = lng; }

// Metres along the earth's surface.
GLatLng.prototype.distanceFrom = function (other) {
    var rad = Math.PI / 180, dLat = (other.latitude - this.latitude) * rad, dLng = (other.longitude - this.longitude) * rad;
    var a = Math.pow(Math.sin(dLat / 2), 2) + Math.cos(this.latitude * rad) * Math.cos(other.latitude * rad) * Math.pow(Math.sin(dLng / 2), 2);
    return 2 * 6378137 * Math.asin(Math.sqrt(a));
};

function GMap2(container) { this.container = container; }
GMap2.prototype.setCenter = function (center, zoom) { this.center = center; this.zoom = zoom; };

var GEvent = {
    addListener: function (source, name, handler) { (source.listeners[name] = source.listeners[name] || []).push(handler); },
    trigger: function (source, name) { (source.listeners[name] || []).forEach(function (handler) { handler.call(source); }); }
};

// One leg of a route, between two waypoints.
function GRoute(meters) { this.meters = meters; }
GRoute.prototype.getDistance = function () { return { meters: this.meters, html: (this.meters / 1000).toFixed(1) + " km" }; };

function GDirections(map) { this.map = map; this.listeners = {}; this.routes = []; }

// waypoints: "latitude,longitude" texts; "load" or "error" follows once the call has returned.
GDirections.prototype.loadFromWaypoints = function (waypoints) {
    var self = this, points = waypoints.map(function (w) { var f = String(w).split(","); return new GLatLng(parseFloat(f[0]), parseFloat(f[1])); });
    var valid = points.length > 1 && points.every(function (p) { return Math.abs(p.latitude) <= 90 && Math.abs(p.longitude) <= 180; });
    this.routes = [];
    for (var i = 1; valid && i < points.length; i++) this.routes.push(new GRoute(points[i - 1].distanceFrom(points[i])));
    setTimeout(function () { GEvent.trigger(self, valid ? "load" : "error"); }, 0);
};
GDirections.prototype.getNumRoutes = function () { return this.routes.length; };
GDirections.prototype.getRoute = function (i) { return this.routes[i]; };
GDirections.prototype.getDistance = function () {
    return GRoute.prototype.getDistance.call({ meters: this.routes.reduce(function (sum, r) { return sum + r.meters; }, 0) });
};
GDirections.prototype.getDuration = function () {
    var seconds = this.getDistance().meters / (SPEED_KMH / 3.6), minutes = Math.round(seconds / 60);
    var hours = Math.floor(minutes / 60), rest = minutes % 60;
    return { seconds: seconds, html: (hours > 0 ? hours + (hours == 1 ? " hour " : " hours ") : "") + rest + (rest == 1 ? " min" : " mins") };
};
