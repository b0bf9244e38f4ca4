var site_ready = true;
