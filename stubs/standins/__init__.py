"""Stand-in services, one module a service; servers.py loads every module here."""
