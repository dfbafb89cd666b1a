{
  "_stand_in": "Stand-in for the SmartDNS API server's /api/server-list.php, served by python3 -m http.server from stubs/; JSON has no comments, so this field says it.",
  "servers": [
    { "id": "fra-1", "name": "Frankfurt 1", "location": "Frankfurt, DE", "ipv4": "203.0.113.10", "ipv6": "2001:db8::10", "latency": 18, "status": "online" },
    { "id": "ams-1", "name": "Amsterdam 1", "location": "Amsterdam, NL", "ipv4": "203.0.113.11", "ipv6": "2001:db8::11", "latency": 24, "status": "Online" },
    { "id": "par-1", "name": "Paris 1", "location": "Paris, FR", "ipv4": "203.0.113.12", "ipv6": "", "latency": 0, "status": "offline" }
  ]
}
