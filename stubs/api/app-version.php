{
  "_stand_in": "Stand-in for the SmartDNS API server's /api/app-version.php, served by python3 -m http.server from stubs/; JSON has no comments, so this field says it.",
  "version": "0.2.0",
  "build": "0.2.000",
  "required": false,
  "url": "https://dns.jordansample.example/download",
  "notes": "Stand-in release notes."
}
