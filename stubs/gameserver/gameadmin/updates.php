Meadow|3f2a91
Caves|9b1c07